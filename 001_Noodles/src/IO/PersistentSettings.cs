/*
 * Keeps a process-wide key-value store of settings in memory and loads and saves it as a single
 * file in persistent storage. Initialize must be called first: it creates the store and reads the
 * file, choosing a value class for each entry from its stored type name and asking the game to
 * create any other type. The typed getters and setters then work on the in-memory store only, and
 * Syncronize rewrites the whole file from it. The file holds a 16-bit entry count, followed for
 * each entry by its key, its type name and the value's own serialized bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Noodles.IO {
    public class PersistentSettings {
        private const string SettingsFile = "user.settings";

        private static Dictionary<string, ISerializable> m_values;

        public static void Initialize(Noodles.Game.NoodlesGame shell) {
            m_values = new Dictionary<string, ISerializable>();
            FileStream stream = null;
            try {
                stream = PersistentStorage.GetFileStream(SettingsFile, FileMode.OpenOrCreate);
                BinaryReader reader = new BinaryReader(stream);
                if (stream != null) {
                    // Each entry's key and type name decide which class reads the value bytes that
                    // follow them.
                    int numPairs = reader.ReadInt16();
                    for (int i = 0; i < numPairs; ++i) {
                        string key = reader.ReadString();
                        string typeName = reader.ReadString();

                        ISerializable value = null;
                        // The type names p, f and d are also accepted; p is read as a BoxedValue,
                        // and f and d as a BoxedString.
                        if (typeName.Equals(BoxedValue.TypeName) || typeName.Equals("p")) {
                            value = new BoxedValue();
                        } else if (typeName.Equals(BoxedLong.TypeName)) {
                            value = new BoxedLong();
                        } else if (typeName.Equals(BoxedString.TypeName) || typeName.Equals("f") || typeName.Equals("d")) {
                            value = new BoxedString();
                        } else {
                            // Any other type name is passed to the game; if it returns null, the
                            // entry is not stored.
                            value = shell.CreateSerializableObject(typeName);
                        }

                        if (value != null) {
                            value.Read(stream);
                            m_values[key] = value;
                        }
                    }

                    stream.Dispose();
                }
            } catch (Exception) {
                // Any failure while reading discards everything read so far, leaving an empty
                // store, and closes the file.
                m_values.Clear();
                if (stream != null) {
                    stream.Dispose();
                }
            }

        }

        /// <summary>
        /// Each getter returns a default (false, 0 or an empty string) when the key is missing or
        /// holds a different kind of value. A single BoxedValue serves GetBool, GetByte, GetShort
        /// and GetInt alike.
        /// </summary>
        public static bool GetBool(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedValue) {
                    return ((BoxedValue) value).Value != 0;
                }
            }
            return false;
        }

        /// <summary>
        /// The Byte and Short getters keep only the low bits: a stored 300 reads as 44 from
        /// GetByte, and a stored 70000 reads as 4464 from GetShort.
        /// </summary>
        public static byte GetByte(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedValue) {
                    return (byte) (((BoxedValue) value).Value & 0xFF);
                }
            }

            return 0;
        }

        public static short GetShort(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedValue) {
                    return (short) (((BoxedValue) value).Value & 0xFFFF);
                }
            }

            return 0;
        }

        public static int GetInt(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedValue) {
                    return ((BoxedValue) value).Value;
                }
            }

            return 0;
        }

        public static long GetLong(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedLong) {
                    return ((BoxedLong) value).Value;
                }
            }

            return 0;
        }

        public static string GetString(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value)) {
                if (value is BoxedString) {
                    return ((BoxedString) value).Value;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the stored object itself when it is a T, such as a game-defined ISerializable;
        /// otherwise it returns the default of T.
        /// </summary>
        public static T Get<T>(string key) {
            ISerializable value;
            if (m_values.TryGetValue(key, out value) && (value is T)) {
                return (T) value;
            }
            return default(T);
        }

        /// <summary>
        /// Setters replace any existing entry under the key, whatever its kind; nothing reaches the
        /// file until Syncronize is called.
        /// </summary>
        public static void SetBool(string key, bool value) {
            m_values[key] = new BoxedValue() { Value = (value ? 1 : 0), Format = BoxedValue.Type.Boolean };
        }

        public static void SetByte(string key, byte value) {
            m_values[key] = new BoxedValue() { Value = value, Format = BoxedValue.Type.Byte };
        }

        public static void SetInt16(string key, short value) {
            m_values[key] = new BoxedValue() { Value = value, Format = BoxedValue.Type.Short };
        }

        public static void SetInt32(string key, int value) {
            m_values[key] = new BoxedValue() { Value = value, Format = BoxedValue.Type.Int };
        }

        public static void SetInt64(string key, long value) {
            m_values[key] = new BoxedLong() { Value = value };
        }

        public static void SetString(string key, string value) {
            m_values[key] = new BoxedString() { Value = value };
        }

        public static void SetObject(string key, ISerializable value) {
            m_values[key] = value;
        }

        public static bool ContainsKey(string key) {
            return m_values.ContainsKey(key);
        }

        public static void Clear() {
            m_values.Clear();
        }

        public static void Syncronize() {
            // FileMode.Create truncates the file, so every call rewrites the whole store; nothing
            // happens if no stream is returned.
            FileStream stream = PersistentStorage.GetFileStream(SettingsFile, FileMode.Create);
            if (stream != null) {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.WriteInt16(m_values.Keys.Count);
                foreach (string key in m_values.Keys) {
                    ISerializable value = m_values[key];
                    writer.WriteString(key);
                    writer.WriteString(value.GetTypeName());
                    value.Write(stream);
                }
                writer.Dispose();
                stream.Dispose();
            }
        }
    }
}
