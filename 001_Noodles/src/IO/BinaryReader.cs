using System;

namespace Noodles.IO
{
    /// <summary>
    /// Reads what BinaryWriter writes: integers and chars big-endian, one byte at a time, strings
    /// as a 16-bit UTF-8 byte count and the bytes. Nothing is buffered, so several readers and
    /// writers may share one stream. Past the end Read gives -1, so ReadInt32 gives -1 there.
    /// </summary>
    public class BinaryReader
    {
        // internal data
        private Stream m_stream;

        public BinaryReader(Stream stream)
        {
            m_stream = stream;
        }

        public virtual int Read()
        {
            return m_stream.ReadByte();
        }

        /// <summary>
        /// Seven bits a byte, lowest first; a set top bit means another byte follows.
        /// </summary>
        public virtual int Read7BitEncoded()
        {
            int value = 0;
            int shift = 0;
            int b;
            do
            {
                b = Read();
                value |= (b & 0x7f) << shift;
                shift += 7;
            } while ((b & 0x80) != 0 && b != -1);
            return value;
        }

        public virtual bool ReadBool()
        {
            return ReadByte() != 0;
        }

        public virtual byte ReadByte()
        {
            return (byte)Read();
        }

        public virtual short ReadInt16()
        {
            int value = (Read() & 0xff) << 8;
            value |= Read() & 0xff;
            return (short)value;
        }

        public virtual int ReadInt32()
        {
            int value = (Read() & 0xff) << 24;
            value |= (Read() & 0xff) << 16;
            value |= (Read() & 0xff) << 8;
            value |= Read() & 0xff;
            return value;
        }

        public virtual string ReadString()
        {
            int length = ReadInt16() & 0xffff;
            Byte[] bytes = new Byte[length];
            for (int i = 0; i < length; ++i)
            {
                bytes[i] = (byte)Read();
            }
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
