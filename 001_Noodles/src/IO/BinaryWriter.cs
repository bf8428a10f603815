/*
 * Writes values to the engine Stream. Integers and chars are written by hand, byte by byte and
 * high byte first, while doubles and floats go through a System.IO.BinaryWriter on the same base
 * stream, which writes them little-endian. Strings are UTF-8 with a 16-bit byte-count prefix.
 */
using System;
using System.Text;

namespace Noodles.IO
{
    public class BinaryWriter
    {
        // internal data
        private Stream m_stream;
        private System.IO.BinaryWriter m_writer;

        public BinaryWriter(Stream stream)
        {
            m_stream = stream;
            // Wraps the stream's BaseStream, so both write paths reach the same underlying data.
            m_writer = new System.IO.BinaryWriter(stream.BaseStream());
        }

        public virtual void Dispose()
        {
            // Disposing the System.IO.BinaryWriter closes the base stream too.
            m_writer.Dispose();
        }

        /// <summary>
        /// Seven bits a byte, lowest first; a set top bit means another byte follows. 300 is
        /// written as AC 02.
        /// </summary>
        public virtual void Write7BitEncoded(int value)
        {
            // The cast to uint makes negative values take five bytes: -1 is written as FF FF FF FF
            // 0F.
            uint v = (uint)value;
            while (v >= 0x80)
            {
                WriteByte((int)(v | 0x80));
                v >>= 7;
            }
            WriteByte((int)v);
        }

        public virtual void WriteBool(bool value)
        {
            WriteByte(value ? 1 : 0);
        }

        public virtual void WriteByte(int value)
        {
            // Only the low 8 bits are kept, so 0x1FF is written as FF.
            m_stream.WriteByte((byte)(value & 0xff));
        }

        public virtual void WriteChar(char ch)
        {
            // High byte first: 'A' is written as 00 41.
            WriteByte((ch >> 8) & 0xff);
            WriteByte((ch) & 0xff);
        }

        public virtual void WriteDouble(double value)
        {
            m_writer.Write(value);
        }

        public virtual void WriteFloat(float value)
        {
            m_writer.Write(value);
        }

        public virtual void WriteInt16(int value)
        {
            // 0x1234 is written as 12 34; bits above 16 are dropped.
            WriteByte((value >> 8) & 0xff);
            WriteByte((value) & 0xff);
        }

        public virtual void WriteInt32(int value)
        {
            // 0x01020304 is written as 01 02 03 04.
            WriteByte((value >> 24) & 0xff);
            WriteByte((value >> 16) & 0xff);
            WriteByte((value >> 8) & 0xff);
            WriteByte((value) & 0xff);
        }

        public virtual void WriteInt64(long value)
        {
            WriteByte((int)(value >> 56) & 0xff);
            WriteByte((int)(value >> 48) & 0xff);
            WriteByte((int)(value >> 40) & 0xff);
            WriteByte((int)(value >> 32) & 0xff);
            WriteByte((int)(value >> 24) & 0xff);
            WriteByte((int)(value >> 16) & 0xff);
            WriteByte((int)(value >> 8) & 0xff);
            WriteByte((int)(value) & 0xff);
        }

        /// <summary>
        /// The prefix is the UTF-8 byte count in 16 bits, from 0 to 65535. Longer counts keep only
        /// their low 16 bits. Null is written as the empty string, so a reader stays in step.
        /// </summary>
        public virtual void WriteString(string value)
        {
            if (value == null)
            {
                value = "";
            }

            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            this.WriteInt16(bytes.Length);
            this.Write(bytes);
        }

        public virtual void Write(Byte[] buffer)
        {
            this.Write(buffer, 0, buffer.Length);
        }

        public virtual void Write(Byte[] buffer, int index, int count)
        {
            // Writes one byte per call; index plus count must stay within the buffer.
            for (int i = index; i < index + count; ++i)
            {
                this.WriteByte(buffer[i]);
            }
        }
    }
}
