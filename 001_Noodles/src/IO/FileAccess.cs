/*
 * Whether a file is opened for reading, writing or both.
 */
namespace Noodles.IO
{
    public enum FileAccess
    {
        Read,
        Write,
        ReadWrite
    }
}
