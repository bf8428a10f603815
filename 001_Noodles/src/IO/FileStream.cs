/*
 * Adapts a System.IO.Stream to the engine's Stream abstraction, forwarding every property and
 * every read, write, seek and flush call to the wrapped m_baseStream. Instances come from two
 * places. The path constructors open a System.IO.FileStream after translating the engine's mode
 * and access enums. OpenResource wraps a title-container stream for packaged content. BaseStream
 * exposes the wrapped stream for code that needs the framework type.
 */
using NoodlesIO = Noodles.IO;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Noodles.IO
{
    public class FileStream : Stream
    {
        /// <summary>
        /// Owned by this wrapper; Dispose disposes it.
        /// </summary>
        private System.IO.Stream m_baseStream;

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
        #endregion

        #region Constructors/Destructors
        /// <summary>
        /// Takes an already-open stream without checking it; OpenResource builds wrappers this way.
        /// </summary>
        internal FileStream(System.IO.Stream stream)
        {
            m_baseStream = stream;
        }

        /// <summary>
        /// Without an access argument, the framework chooses the default access for the mode.
        /// </summary>
        public FileStream(string path, FileMode mode)
        {
            m_baseStream = new System.IO.FileStream(path, GetFileMode(mode));
        }

        public FileStream(string path, FileMode mode, FileAccess access)
        {
            m_baseStream = new System.IO.FileStream(path, GetFileMode(mode), GetFileAccess(access));
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Any value not listed, including Create, maps to System.IO.FileMode.Create, which creates
        /// the file or overwrites an existing one.
        /// </summary>
        private System.IO.FileMode GetFileMode(NoodlesIO.FileMode mode)
        {
            switch (mode)
            {
                case NoodlesIO.FileMode.Append:       return System.IO.FileMode.Append;
                case NoodlesIO.FileMode.CreateNew:    return System.IO.FileMode.CreateNew;
                case NoodlesIO.FileMode.Open:         return System.IO.FileMode.Open;
                case NoodlesIO.FileMode.OpenOrCreate: return System.IO.FileMode.OpenOrCreate;
                case NoodlesIO.FileMode.Truncate:     return System.IO.FileMode.Truncate;
                default:                   			  return System.IO.FileMode.Create;
            }
        }

        /// <summary>
        /// Read and Write map directly; any other value gives ReadWrite.
        /// </summary>
        private System.IO.FileAccess GetFileAccess(NoodlesIO.FileAccess access)
        {
            switch (access)
            {
                case NoodlesIO.FileAccess.Read: return System.IO.FileAccess.Read;
                case NoodlesIO.FileAccess.Write: return System.IO.FileAccess.Write;
                default: return System.IO.FileAccess.ReadWrite;
            }
        }
        #endregion

        public override System.IO.Stream BaseStream()
        {
            return m_baseStream;
        }

        #region Static methods to manipulate FileStream object
        /// <summary>
        /// Asset names are relative to the Content folder and are opened through TitleContainer, so
        /// they resolve to files packaged with the title. A missing file gives null.
        /// </summary>
        public static NoodlesIO.Stream OpenResource(string assetName)
        {
            // The disk check uses the platform path separator while TitleContainer gets a
            // backslash path, so both must name the same file for a present asset to open.
            if (!File.Exists(Path.Combine(System.AppContext.BaseDirectory, "Content", assetName)))
                return null;
            System.IO.Stream baseStream = TitleContainer.OpenStream("Content\\" + assetName);
            return new FileStream(baseStream);
        }
        #endregion

        #region Implementing Stream methods
        public override int Read(byte[] buffer, int offset, int count)
        {
            return m_baseStream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return m_baseStream.ReadByte();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // The origin is converted by numeric value, so the engine's SeekOrigin members must
            // keep the framework's values for Begin, Current and End.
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

        #region Implementing Destructors/Dispose
        /// <summary>
        /// The null check covers a wrapper built with a null stream. The field stays set, so a
        /// second call disposes the same stream again.
        /// </summary>
        public override void Dispose()
        {
            if (m_baseStream != null)
                m_baseStream.Dispose();
        }
        #endregion
    }
}
