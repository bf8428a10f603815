/*
 * Holds one leaderboard row: rating, gamertag and score in fields, plus a keyed set of typed
 * values packed into a "ScoreBlob" column. ReadEntry copies the fields from a gamer-services entry
 * and parses up to BlobSize bytes of blob. WriteEntry fills the row for this item's leaderboard,
 * adds a time stamp and writes the packed values. The getters return a default when a key is
 * missing or holds another type.
 */
using Microsoft.Xna.Framework.GamerServices;
using Noodles.IO;
using System.Collections.Generic;


namespace Noodles.Game
{
    public class LeaderboardItem
    {
        /// <summary>
        /// Values keyed by name; every setter replaces any earlier value under the same key.
        /// </summary>
        private Dictionary<string, Noodles.IO.ISerializable> m_values;

        public string Gamertag { get; private set; }
        /// <summary>
        /// ReadEntry and WriteEntry do not set or write Rank.
        /// </summary>
        public int Rank;
        public long Rating;
        public int Score;

        public LeaderboardIdentity LeaderboardId;

        /// <summary>
        /// Builds an empty item for writing; the identity picks the leaderboard in WriteEntry.
        /// </summary>
        public LeaderboardItem(LeaderboardIdentity id)
        {
            LeaderboardId = id;
            m_values = new Dictionary<string, ISerializable>();
        }

        /// <summary>
        /// Builds an item from a downloaded entry; LeaderboardId stays unset here.
        /// </summary>
        internal LeaderboardItem(LeaderboardEntry entry)
        {
            m_values = new Dictionary<string, ISerializable>();
            ReadEntry(entry);
        }

        internal void ReadEntry(LeaderboardEntry entry)
        {
            Rating = entry.Rating;
            Gamertag = entry.Gamer.Gamertag;
            Score = entry.Columns.GetValueInt32("Score");

            // At most BlobSize bytes are read into a zero-filled buffer, so anything longer is cut
            // off before parsing.
            var reader = new System.IO.BinaryReader(entry.Columns.GetValueStream("ScoreBlob"));
            byte[] array = new byte[BlobSize];
            reader.Read(array, 0, array.Length);
            var stream = new Noodles.IO.MemoryStream(array);
            this.ReadBlob(stream);
            stream.Dispose();
        }

        internal void WriteEntry(LeaderboardWriter writer)
        {
            var entry = writer.GetLeaderboard(LeaderboardId);

            entry.Rating = Rating;
            entry.Columns.SetValue("Score", Score);

            entry.Columns.SetValue("TimeStamp", System.DateTime.Now);

            var stream = new Noodles.IO.MemoryStream(BlobSize);
            this.WriteBlob(stream);
            var array = stream.GetBuffer();
            entry.Columns.GetValueStream("ScoreBlob").Write(array, 0, array.Length);
            stream.Dispose();
        }

        private void ReadBlob(Noodles.IO.Stream stream)
        {
            Noodles.IO.BinaryReader reader = new Noodles.IO.BinaryReader(stream);
            // Blob layout: a 16-bit count, then for each value its key, its type name and its own
            // serialized payload.
            var total = reader.ReadInt16();

            for (int i = 0; i < total; i++)
            {
                var key = reader.ReadString();
                var type = reader.ReadString();
                ISerializable value = null;

                // The three boxed types are built here. Any other type name goes to the shell's
                // factory. A value it cannot create is not stored, and since its payload cannot be
                // stepped over, the entries after it are not read.
                if (type.Equals(typeof(BoxedValue).Name))
                {
                    value = new BoxedValue();
                }
                else if (type.Equals(typeof(BoxedLong).Name))
                {
                    value = new BoxedLong();
                }
                else if (type.Equals(typeof(BoxedString).Name))
                {
                    value = new BoxedString();
                }
                else
                {
                    value = XnaGame.Instance.Shell.CreateSerializableObject(type);
                }

                if (value != null)
                {
                    value.Read(stream);
                    m_values[key] = value;
                }
                else
                {
                    break;
                }
            }
            stream.Dispose();
        }

        private void WriteBlob(Noodles.IO.Stream stream)
        {
            Noodles.IO.BinaryWriter writer = new Noodles.IO.BinaryWriter(stream);

            // The key count is written as a 16-bit value, matching the ReadInt16 in ReadBlob.
            writer.WriteInt16(m_values.Keys.Count);
            foreach (var key in m_values.Keys)
            {
                var value = m_values[key];
                writer.WriteString(key);
                writer.WriteString(value.GetTypeName());
                value.Write(stream);
            }
            stream.Dispose();
        }


        #region -------GET DATA FROM THE ITEM-----------

        /// <summary>
        /// True only for a stored BoxedValue with a non-zero value; a missing key or another type
        /// gives false.
        /// </summary>
        public bool GetBool(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedValue && ((BoxedValue)serial).Value != 0)
                {
                    return true;
                }
            }
            return false;
        }

        public byte GetByte(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedValue)
                {
                    // Keeps the low 8 bits: a stored 300 reads back as 44.
                    return (byte)(((BoxedValue)serial).Value & 0xFF);
                }
            }
            return 0;
        }

        public short GetShort(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedValue)
                {
                    // Keeps the low 16 bits before the cast: a stored 70000 reads back as 4464.
                    return (short)(((BoxedValue)serial).Value & 0xFFFF);
                }
            }
            return 0;
        }

        public int GetInt(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedValue)
                {
                    return ((BoxedValue)serial).Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only BoxedLong values are read here, so a value stored with SetInt32 gives 0 from
        /// GetLong, and one stored with SetInt64 gives 0 from GetInt.
        /// </summary>
        public long GetLong(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedLong)
                {
                    return ((BoxedLong)serial).Value;
                }
            }
            return 0;
        }

        public string GetString(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is BoxedString)
                {
                    return ((BoxedString)serial).Value;
                }
            }
            return "";
        }

        /// <summary>
        /// Gives default(T) when the key is missing or the stored object is not a T, which is null
        /// for reference types.
        /// </summary>
        public T Get<T>(string key)
        {
            ISerializable serial;
            if (m_values.TryGetValue(key, out serial))
            {
                if (serial is T)
                {
                    return (T)serial;
                }
            }

            return default(T);
        }

        #endregion

        #region -------SET DATA INTO THE ITEM,  Will replace existing values with the same key------

        /// <summary>
        /// Stored as 1 or 0 with a Boolean format tag; GetBool treats any non-zero value as true.
        /// </summary>
        public void SetBool(string key, bool value)
        {
            m_values[key] = new BoxedValue()
            {
                Value = (value) ? 1 : 0,
                Format = BoxedValue.Type.Boolean
            };
        }

        public void SetByte(string key, byte value)
        {
            m_values[key] = new BoxedValue()
            {
                Value = value,
                Format = BoxedValue.Type.Byte
            };
        }

        public void SetInt16(string key, short value)
        {
            m_values[key] = new BoxedValue()
            {
                Value = value,
                Format = BoxedValue.Type.Short
            };
        }

        public void SetInt32(string key, int value)
        {
            m_values[key] = new BoxedValue()
            {
                Value = value,
                Format = BoxedValue.Type.Int
            };
        }

        public void SetInt64(string key, long value)
        {
            m_values[key] = new BoxedLong()
            {
                Value = value
            };
        }

        public void SetString(string key, string value)
        {
            m_values[key] = new BoxedString()
            {
                Value = value
            };
        }

        /// <summary>
        /// Any ISerializable can be stored; after a round trip through the blob, it comes back only
        /// if ReadBlob can build its type from the written type name.
        /// </summary>
        public void SetObject(string key, ISerializable value)
        {
            m_values[key] = value;
        }

        #endregion
        /// <summary>
        /// Static, so it is shared: it sets the read buffer size in ReadEntry and the initial
        /// stream size in WriteEntry.
        /// </summary>
        public static int BlobSize = 512;
    }
}
