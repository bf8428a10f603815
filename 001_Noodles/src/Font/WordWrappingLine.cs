namespace Noodles.Font
{
    /// <summary>
    /// One wrapped line: a slice of the whole text.
    /// </summary>
    public struct WordWrappingLine
    {
        public int Offset;
        public int Length;
    }
}
