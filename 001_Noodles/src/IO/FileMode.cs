/*
 * Ways a file can be opened, created, truncated or appended to.
 */
namespace Noodles.IO
{
    public enum FileMode
    {
        Append,
        Create,
        CreateNew,
        Open,
        OpenOrCreate,
        Truncate
    }
}
