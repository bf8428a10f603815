/*
 * String setting held by PersistentSettings; it is serialized as a single string through the
 * project's BinaryWriter and BinaryReader.
 */
namespace Noodles.IO {
    class BoxedString : ISerializable {
        public static readonly string TypeName = "BoxedString";

        public string Value;

        public void Write(Stream stream) {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.WriteString(Value);
        }

        public void Read(Stream stream) {
            BinaryReader br = new BinaryReader(stream);
            Value = br.ReadString();
        }

        public string GetTypeName() {
            return TypeName;
        }
    }
}
