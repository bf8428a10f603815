/*
 * Wraps an XNA texture loaded through ContentManager and reports its size and mip level count. The
 * constructor is private, so instances come only from the static factories. The name-based
 * factories try a load and give null when it fails.
 */
namespace Noodles.Rendering
{
    public class Texture2D
    {
        /// <summary>
        /// Exposed unchanged through GetTexId for drawing code.
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.Texture2D m_texture;

        private Texture2D() { }
        ~Texture2D()
        {
        }

        public Microsoft.Xna.Framework.Graphics.Texture2D GetTexId()
        {
            return m_texture;
        }

        public float GetWidth()
        {
            return m_texture.Width;
        }

        public float GetHeight()
        {
            return m_texture.Height;
        }

        /// <summary>
        /// Both queries report false regardless of the texture.
        /// </summary>
        public bool IsCubeMap()
        {
            return false;
        }

        public int GetNumMipmapCount()
        {
            return m_texture.LevelCount;
        }

        public bool GenerateMipmap()
        {
            return false;
        }

        /// <summary>
        /// Any exception from the content load is caught and reported as false, leaving m_texture
        /// unset.
        /// </summary>
        public bool Initialize(string name)
        {
            try
            {
                m_texture = ContentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(name);
                return true;
            }
            catch (System.Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// All three name-based factories do the same thing and give null when the texture cannot
        /// be loaded.
        /// </summary>
        public static Texture2D GetCachedTexture(string name)
        {
            Texture2D tex = new Texture2D();
            return tex.Initialize(name) ? tex : null;
        }

        public static Texture2D CreateTexture(string name)
        {
            Texture2D tex = new Texture2D();
            return tex.Initialize(name) ? tex : null;
        }

        public static Texture2D CreateCachedTexture(string name)
        {
            Texture2D tex = new Texture2D();
            return tex.Initialize(name) ? tex : null;
        }

        public static Texture2D CreateTexture(int width, int height, TextureFormats format)
        {
            return new Texture2D();
        }
    }
}
