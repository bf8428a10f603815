namespace Noodles.Font
{
    /// <summary>
    /// One entry of the font list, taken apart by FontManager. Size is 0 when the file name
    /// carries none.
    /// </summary>
    public class FontDescription
    {
        public string Name;
        public string FileName;
        public int Size;
        public bool IsSystemFont;
    }
}
