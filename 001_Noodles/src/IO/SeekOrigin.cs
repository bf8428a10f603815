namespace Noodles.IO
{
    /// <summary>
    /// Same numbers as System.IO.SeekOrigin; the streams cast through int.
    /// </summary>
    public enum SeekOrigin
    {
        Begin = 0,
        Current = 1,
        End = 2
    }
}
