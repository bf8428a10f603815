/*
 * Objects that save to and load from a stream and report a type name.
 */
namespace Noodles.IO
{
    public interface ISerializable
    {
        void Write(Stream stream);
        void Read(Stream stream);
        string GetTypeName();
    }
}
