using Noodles.Game;

namespace Noodles
{
    /// <summary>
    /// Loads content through its own XNA content manager under the game's content root, and can
    /// unload one asset at a time, by name or by the texture it gave. A name it never loaded is
    /// ignored, so MenuSystem may unload images that came through XnaGame.Content.
    /// </summary>
    public static class ContentManager
    {
        private static Microsoft.Xna.Framework.Content.ContentManager m_content;
        private static System.Collections.Generic.Dictionary<string, object> m_assets = new System.Collections.Generic.Dictionary<string, object>();

        /// <summary>
        /// XnaGame's constructor calls this before it sets Content.RootDirectory, so the content
        /// manager itself is made on first use.
        /// </summary>
        public static void Initialize()
        {
            m_content = null;
            m_assets.Clear();
        }

        private static Microsoft.Xna.Framework.Content.ContentManager Content()
        {
            if (m_content == null)
            {
                m_content = new Microsoft.Xna.Framework.Content.ContentManager(XnaGame.Instance.Services, XnaGame.Instance.Content.RootDirectory);
            }
            return m_content;
        }

        public static T Load<T>(string assetName)
        {
            T asset = Content().Load<T>(assetName);
            m_assets[Key(assetName)] = asset;
            return asset;
        }

        /// <summary>
        /// The asset for the current culture ("Text/Strings.fr-FR", then "Text/Strings.fr"), else
        /// the neutral one.
        /// </summary>
        public static T LoadLocalizedAsset<T>(string assetName)
        {
            return Content().LoadLocalized<T>(assetName);
        }

        public static void Unload(string assetName)
        {
            string key = Key(assetName);
            if (m_assets.Remove(key))
            {
                m_content.UnloadAsset(key);
            }
        }

        public static void Unload(Noodles.Rendering.Texture2D texture)
        {
            if (texture == null)
            {
                return;
            }
            foreach (System.Collections.Generic.KeyValuePair<string, object> entry in m_assets)
            {
                if (ReferenceEquals(entry.Value, texture.GetTexId()))
                {
                    Unload(entry.Key);
                    return;
                }
            }
        }

        // The XNA content manager keys its assets with forward slashes.
        private static string Key(string assetName)
        {
            return assetName.Replace('\\', '/');
        }
    }
}
