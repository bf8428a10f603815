/*
 * Small integer setting stored with a format byte. Write emits the format and then the value at
 * that width, keeping only the low 8 or 16 bits for Byte and Short and writing any nonzero value
 * as true for Boolean; Read mirrors this. Example: Value 300 with Format Byte is written as 44 and
 * reads back as 44. Any format byte other than the first three is read as Int.
 */
namespace Noodles.IO {
    class BoxedValue : ISerializable {
        public static readonly string TypeName = "BoxedValue";

        public enum Type { Boolean, Byte, Short, Int };

        public int Value;
        public Type Format = Type.Int;

        public void Write(Stream stream) {
            BinaryWriter bw = new BinaryWriter(stream);
            bw.WriteByte((int) Format);
            switch (Format) {
                case Type.Boolean:
                    bw.WriteBool(Value != 0);
                    break;
                case Type.Byte:
                    bw.WriteByte(Value & 0xFF);
                    break;
                case Type.Short:
                    bw.WriteInt16(Value & 0xFFFF);
                    break;
                default:
                    bw.WriteInt32(Value);
                    break;
            }
        }

        public void Read(Stream stream) {
            BinaryReader br = new BinaryReader(stream);
            Format = (Type) br.ReadByte();
            switch (Format) {
                case Type.Boolean:
                    Value = br.ReadBool() ? 1 : 0;
                    break;
                case Type.Byte:
                    Value = br.ReadByte();
                    break;
                case Type.Short:
                    Value = br.ReadInt16();
                    break;
                default:
                    Value = br.ReadInt32();
                    break;
            }
        }

        public string GetTypeName() {
            return TypeName;
        }
    }
}
