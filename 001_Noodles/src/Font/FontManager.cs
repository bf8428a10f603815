using System;

using Microsoft.Xna.Framework.Graphics;

namespace Noodles.Font
{
    /// <summary>
    /// The font registry. FileNames comes from the "noodles" content file (see FontManagerReader).
    /// Each entry is a path under the content root: one ending in ".pck" is a bitmap font (a PNG
    /// with cpCk and cfNt chunks), any other is a SpriteFont asset. The file's own name gives the
    /// font's name, and a trailing "_size" its size: "Fonts/Segoe WP_12" is "Segoe WP" at 12,
    /// "Assets/menu_font.pck" is the bitmap font "menu_font".
    /// </summary>
    public class FontManager
    {
        public static FontManager instance;

        public string[] FileNames;

        private static Microsoft.Xna.Framework.Content.ContentManager m_content;
        private static System.Collections.Generic.List<FontDescription> m_descriptions = new System.Collections.Generic.List<FontDescription>();

        public static void Initialize(IServiceProvider services, string rootDirectory)
        {
            m_content = new Microsoft.Xna.Framework.Content.ContentManager(services, rootDirectory);
            m_descriptions.Clear();
            for (int i = 0; i < instance.FileNames.Length; i++)
            {
                string file = instance.FileNames[i];
                FontDescription desc = new FontDescription();
                desc.FileName = file;
                desc.IsSystemFont = !file.EndsWith(".pck", StringComparison.OrdinalIgnoreCase);
                string name = System.IO.Path.GetFileName(file.Replace('\\', '/'));
                if (!desc.IsSystemFont)
                {
                    name = name.Substring(0, name.Length - 4);
                }
                int sep = name.LastIndexOf('_');
                if (sep > 0 && int.TryParse(name.Substring(sep + 1), out desc.Size))
                {
                    name = name.Substring(0, sep);
                }
                desc.Name = name;
                m_descriptions.Add(desc);
            }
        }

        public static FontObject CreateFontObject(string name)
        {
            return CreateFontObject(name, 0);
        }

        /// <summary>
        /// Takes the font of that name whose size is nearest and scales it to the size asked for
        /// (size 0: as it is). Null when no font has that name.
        /// </summary>
        public static FontObject CreateFontObject(string name, int size)
        {
            FontDescription best = null;
            for (int i = 0; i < m_descriptions.Count; i++)
            {
                FontDescription desc = m_descriptions[i];
                if (desc.Name == name && (best == null || System.Math.Abs(desc.Size - size) < System.Math.Abs(best.Size - size)))
                {
                    best = desc;
                }
            }
            if (best == null)
            {
                return null;
            }
            float scale = (size > 0 && best.Size > 0) ? (float)size / best.Size : 1.0f;
            if (best.IsSystemFont)
            {
                return new FontObject(instance, m_content.Load<SpriteFont>(best.FileName), best, scale);
            }
            return new FontObject(instance, Noodles.IO.FileStream.OpenResource(best.FileName), best, scale);
        }
    }
}
