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
