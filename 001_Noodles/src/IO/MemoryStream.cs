/*
 * Wraps System.IO.MemoryStream behind the engine's Stream abstraction, forwarding every stream
 * call to m_baseStream. Each public constructor creates the framework stream with the matching
 * overload, so growth, writability and buffer visibility follow the framework's rules. Capacity,
 * GetBuffer and ToArray expose the memory-stream extras the base abstraction lacks.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using NoodlesIO = Noodles.IO;

namespace Noodles.IO
{
    public class MemoryStream: Stream
    {
        private System.IO.MemoryStream m_baseStream;

        #region Implementing Stream Abstractions
        public override bool CanRead()
        {
            return m_baseStream.CanRead;
        }

        public override bool CanSeek()
        {
            return m_baseStream.CanSeek;
        }

        public override bool CanWrite()
        {
            return m_baseStream.CanWrite;
        }

        public override long Length()
        {
            return m_baseStream.Length;
        }

        public override long GetPosition()
        {
            return m_baseStream.Position;
        }

        public override void SetPosition(long value)
        {
            m_baseStream.Position = value;
        }

        public virtual int Capacity()
        {
            return m_baseStream.Capacity;
        }

        /// <summary>
        /// Setting a capacity below the current length throws, and a stream built over a caller's
        /// buffer cannot change its capacity.
        /// </summary>
        public virtual void SetCapacity(int value)
        {
            m_baseStream.Capacity = value;
        }
        #endregion

        #region Constructors/Destructors
        internal MemoryStream(System.IO.MemoryStream stream)
        {
            m_baseStream = stream;
        }

        public MemoryStream()
        {
            m_baseStream = new System.IO.MemoryStream();
        }

        /// <summary>
        /// Streams over a supplied buffer are fixed in size: writing past the buffer's end throws
        /// instead of growing it.
        /// </summary>
        public MemoryStream(byte[] buffer)
        {
            m_baseStream = new System.IO.MemoryStream(buffer);
        }

        public MemoryStream(int capacity)
        {
            m_baseStream = new System.IO.MemoryStream(capacity);
        }

        public MemoryStream(byte[] buffer, bool writable)
        {
            m_baseStream = new System.IO.MemoryStream(buffer, writable);
        }

        public MemoryStream(byte[] buffer, int index, int count)
        {
            m_baseStream = new System.IO.MemoryStream(buffer, index, count);
        }

        public MemoryStream(byte[] buffer, int index, int count, bool writable)
        {
            m_baseStream = new System.IO.MemoryStream(buffer, index, count, writable);
        }

        /// <summary>
        /// This is the only overload that can make GetBuffer usable on a supplied buffer, by
        /// passing publiclyVisible as true.
        /// </summary>
        public MemoryStream(byte[] buffer, int index, int count, bool writable, bool publiclyVisible)
        {
            m_baseStream = new System.IO.MemoryStream(buffer, index, count, writable, publiclyVisible);
        }
        #endregion

        public override System.IO.Stream BaseStream()
        {
            return m_baseStream;
        }

        #region Implementing Stream methods
        public override int Read(byte[] buffer, int offset, int count)
        {
            return m_baseStream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return m_baseStream.ReadByte();
        }

        /// <summary>
        /// The origin is converted by numeric value, so both SeekOrigin enums must share the same
        /// member values.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_baseStream.Seek(offset, (System.IO.SeekOrigin)(int)origin);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_baseStream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            m_baseStream.WriteByte(value);
        }

        public override void Flush()
        {
            m_baseStream.Flush();
        }

        #endregion

        #region Methods outside of stream class
        /// <summary>
        /// Returns the whole backing array, including unused capacity beyond Length. Streams over a
        /// supplied buffer throw here unless they were created as publicly visible.
        /// </summary>
        public virtual byte[] GetBuffer()
        {
            return m_baseStream.GetBuffer();
        }

        /// <summary>
        /// Copies only the first Length bytes into a new array, and works whatever the buffer's
        /// visibility.
        /// </summary>
        public virtual byte[] ToArray()
        {
            return m_baseStream.ToArray();
        }

        #endregion

        #region Implementing Destructors/Dispose
        public override void Dispose()
        {
            if (m_baseStream != null)
                m_baseStream.Dispose();
        }
        #endregion

    }
}
