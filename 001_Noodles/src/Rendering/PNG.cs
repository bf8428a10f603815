/*
 * Reads a PNG stream into a list of chunk objects in file order and writes that list back out in
 * Save. Reading checks the 8-byte signature, then takes chunks until IEND or the end of the
 * stream; the stored CRCs are read past, and Save computes new ones from the current data.
 * Chunk.Create looks up a static registry of type codes so that registered types come back as
 * their own subclass, which means registration has to happen before the PNG is constructed.
 * AddChunk keeps IEND as the final chunk.
 */
using System;

namespace Noodles.Rendering
{
    /// <summary>
    /// A PNG file as its list of chunks (each a big-endian length, a four-character type, the data
    /// and a CRC-32 over type and data). Chunk types registered with Chunk.AddToDictionary are
    /// built as their own class when a file is read.
    /// </summary>
    public class PNG
    {
        private static readonly byte[] m_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        /// <summary>
        /// Chunk types are compared as their four type bytes read big-endian, the way ReadInt32
        /// returns them.
        /// </summary>
        private const int IEND = 0x49454E44;

        private System.Collections.Generic.List<Chunk> m_chunks = new System.Collections.Generic.List<Chunk>();

        public PNG(System.IO.Stream stream)
        {
            byte[] signature = new byte[8];
            // A stream shorter than 8 bytes, or one with any other signature, throws
            // InvalidDataException before any chunk is read.
            if (ReadFully(stream, signature) < 8 || !Equal(signature, m_signature))
            {
                throw new System.IO.InvalidDataException("not a PNG stream");
            }
            byte[] head = new byte[8];
            // The loop also ends when fewer than 8 header bytes remain, so a file with no IEND
            // still loads the chunks read so far.
            while (ReadFully(stream, head) == 8)
            {
                int length = ReadInt32(head, 0);
                int type = ReadInt32(head, 4);
                // A length of 2^31 or more reads as negative and the array allocation throws; if
                // the stream ends early, data keeps zeros past what arrived.
                byte[] data = new byte[length];
                ReadFully(stream, data);
                byte[] crc = new byte[4];
                ReadFully(stream, crc);
                m_chunks.Add(Chunk.Create(this, type, data));
                if (type == IEND)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The first chunk of class T, or null.
        /// </summary>
        public T GetChunk<T>() where T : Chunk
        {
            for (int i = 0; i < m_chunks.Count; i++)
            {
                // The as cast also matches subclasses of T, so GetChunk<Chunk>() returns the very
                // first chunk.
                T chunk = m_chunks[i] as T;
                if (chunk != null)
                {
                    return chunk;
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts the chunk before IEND, which must stay last.
        /// </summary>
        public void AddChunk(Chunk chunk)
        {
            int index = m_chunks.Count;
            // Example: with IHDR, IDAT and IEND the index drops from 3 to 2, giving IHDR, IDAT,
            // the new chunk, IEND; when IEND is not last, the chunk is appended.
            if (index > 0 && m_chunks[index - 1].m_type == IEND)
            {
                index--;
            }
            m_chunks.Insert(index, chunk);
        }

        public void Save(System.IO.Stream stream)
        {
            stream.Write(m_signature, 0, m_signature.Length);
            byte[] head = new byte[8];
            for (int i = 0; i < m_chunks.Count; i++)
            {
                Chunk chunk = m_chunks[i];
                // The length comes from Data at save time, so replacing or resizing Data after
                // reading is saved correctly.
                WriteInt32(head, 0, chunk.Data.Length);
                WriteInt32(head, 4, chunk.m_type);
                stream.Write(head, 0, 8);
                stream.Write(chunk.Data, 0, chunk.Data.Length);
                // The CRC covers the type bytes still in head and the data, but not the length; it
                // starts at all ones and is inverted at the end, and head is then reused for its
                // four bytes.
                uint crc = UpdateCrc(0xFFFFFFFF, head, 4, 4);
                crc = UpdateCrc(crc, chunk.Data, 0, chunk.Data.Length) ^ 0xFFFFFFFF;
                WriteInt32(head, 0, (int)crc);
                stream.Write(head, 0, 4);
            }
        }

        // ==============================================================================

        private static int ReadFully(System.IO.Stream stream, byte[] buffer)
        {
            int total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }

        private static bool Equal(byte[] a, byte[] b)
        {
            for (int i = 0; i < b.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static int ReadInt32(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        private static void WriteInt32(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] m_crcTable;

        /// <summary>
        /// CRC-32 as the PNG specification gives it (polynomial 0xEDB88320).
        /// </summary>
        private static uint UpdateCrc(uint crc, byte[] buffer, int offset, int count)
        {
            // The 256-entry table is built once, on first use, and kept for all later calls.
            if (m_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                    }
                    table[n] = c;
                }
                m_crcTable = table;
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = m_crcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        // ==============================================================================

        public class Chunk
        {
            private static System.Collections.Generic.Dictionary<int, Type> m_classes = new System.Collections.Generic.Dictionary<int, Type>();

            /// <summary>
            /// Internal so that PNG can read it when saving and when finding IEND.
            /// </summary>
            internal int m_type;
            protected PNG m_png;

            public byte[] Data;

            public Chunk(PNG png, int type, byte[] data)
            {
                m_png = png;
                m_type = type;
                Data = data;
            }

            /// <summary>
            /// Chunks of this type are then read as chunkClass, through its (PNG, byte[])
            /// constructor.
            /// </summary>
            public static void AddToDictionary(int type, Type chunkClass)
            {
                // Registering the same type again replaces the earlier class.
                m_classes[type] = chunkClass;
            }

            internal static Chunk Create(PNG png, int type, byte[] data)
            {
                Type chunkClass;
                if (m_classes.TryGetValue(type, out chunkClass))
                {
                    // Only png and data are passed, so the subclass constructor must supply the
                    // type code itself; m_type is set nowhere else, and Save writes it as the
                    // chunk type.
                    return (Chunk)Activator.CreateInstance(chunkClass, png, data);
                }
                return new Chunk(png, type, data);
            }
        }
    }
}
