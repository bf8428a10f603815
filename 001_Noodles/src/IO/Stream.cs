/*
 * Abstract byte stream used by the IO code. It exposes the wrapped System.IO.Stream through
 * BaseStream along with reading, writing, seeking and position members. ReadByte and WriteByte are
 * the only members with bodies: unless overridden, ReadByte returns 0 and WriteByte does nothing.
 */
using System.IO;

namespace Noodles.IO {
    public abstract class Stream {
        public virtual int ReadByte() {
            return 0;
        }

        public virtual void WriteByte(byte value) {
        }
    
        public abstract System.IO.Stream BaseStream();

        public abstract bool CanRead();
	    public abstract bool CanSeek();
	    public abstract bool CanWrite();

	    public abstract long Length();

	    public abstract long GetPosition();
	    public abstract void SetPosition(long value);

	    public abstract int Read(byte[] buffer, int offset, int count);
	    public abstract long Seek(long offset, SeekOrigin origin);
        public abstract void Write(byte[] buffer, int offset, int count);
        public abstract void Flush();
        public abstract void Dispose();
    }
}
