// Layout of the "noodles" xnb this reader reads (after the XNB header, reader list
// ["Noodles.Font.FontManagerReader, Noodles"] and the primary object's 7-bit reader index 1):
// Int32 count (little-endian), then count strings (7-bit length + UTF-8), each one font file as
// FontManager describes: "Fonts/Segoe WP_12" (SpriteFont asset, name "Segoe WP", size 12) or
// "Assets/menu_font.pck" (bitmap font).
using Microsoft.Xna.Framework.Content;

namespace Noodles.Font
{
    public class FontManagerReader : ContentTypeReader<FontManager>
    {
        /// <summary>
        /// Reads an Int32 count, then exactly that many strings, keeping them in FileNames in
        /// order.
        /// </summary>
        protected override FontManager Read(ContentReader input, FontManager existingInstance)
        {
            FontManager result = new FontManager();

            int count = input.ReadInt32();
            result.FileNames = new string[count];
            for (int i = 0; i < count; i++)
            {
                result.FileNames[i] = input.ReadString();
            }
            return result;
        }
    }
}
