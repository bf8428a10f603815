/*
 * Loads the engine's boolean settings from one file into a static dictionary in Initialize, and
 * writes them all back in Syncronize. Initialize has to run first, because it creates m_values;
 * GetBool, SetBool and Syncronize use it as it stands. SetBool changes only memory, and nothing
 * reaches the file until Syncronize rewrites it whole.
 */
using System;
using System.Collections.Generic;

namespace Noodles.IO
{
    /// <summary>
    /// The engine's own settings (offline achievements), kept apart from the game's. Same file
    /// layout as PersistentSettings: a 16-bit pair count, then key, type name and payload.
    /// </summary>
    public static class InternalPersistentSettings
    {
        private const string SettingsFile = "internal.settings";

        private static Dictionary<string, BoxedValue> m_values;

        public static void Initialize(Noodles.Game.NoodlesGame shell)
        {
            m_values = new Dictionary<string, BoxedValue>();
            FileStream stream = null;
            try
            {
                stream = PersistentStorage.GetFileStream(SettingsFile, FileMode.OpenOrCreate);
                BinaryReader reader = new BinaryReader(stream);
                int numPairs = reader.ReadInt16();
                for (int i = 0; i < numPairs; ++i)
                {
                    string key = reader.ReadString();
                    // The stored type name is read past and ignored; every payload is read as a
                    // BoxedValue.
                    reader.ReadString();
                    BoxedValue value = new BoxedValue();
                    value.Read(stream);
                    // A key that appears twice keeps its later value.
                    m_values[key] = value;
                }
                stream.Dispose();
            }
            catch (Exception)
            {
                // Any failure while reading drops every value, so a partly read file leaves no
                // keys set and all of them read as false.
                m_values.Clear();
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        public static bool GetBool(string key)
        {
            BoxedValue value;
            // A missing key reads as false; any nonzero stored value reads as true.
            return m_values.TryGetValue(key, out value) && value.Value != 0;
        }

        public static void SetBool(string key, bool value)
        {
            m_values[key] = new BoxedValue() { Value = (value ? 1 : 0), Format = BoxedValue.Type.Boolean };
        }

        public static void Syncronize()
        {
            // Create replaces the old file, so it ends up holding exactly the current pairs,
            // preceded by their count.
            FileStream stream = PersistentStorage.GetFileStream(SettingsFile, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(stream);
            writer.WriteInt16(m_values.Count);
            foreach (KeyValuePair<string, BoxedValue> pair in m_values)
            {
                writer.WriteString(pair.Key);
                writer.WriteString(pair.Value.GetTypeName());
                pair.Value.Write(stream);
            }
            writer.Dispose();
            stream.Dispose();
        }
    }
}
