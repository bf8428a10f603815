/*
 * Long value that can be stored in PersistentSettings under the type name BoxedLong.
 */
namespace Noodles.IO {
    class BoxedLong : ISerializable {
        public static readonly string TypeName = "BoxedLong";

        public long Value;

        public void Write(Stream stream) {
        }

        public void Read(Stream stream) {
        }

        public string GetTypeName() {
            return TypeName;
        }
    }
}
