/*
 * Loads an image together with a table of sprite frames packed into it, read from a 'cpCk' chunk
 * inside the PNG data. Initialize(Stream) first passes the stream to Image.GetImage, then
 * FindOurChunk scans the PNG chunks from the stream's current position. When the chunk is found,
 * the frame table is decoded from it; otherwise the whole image becomes a single frame. Frames are
 * grouped into packs laid out as grids, and the getters turn an animation row and a frame column
 * into a flat frame index within pack m_pid, which this code always sets to 0.
 */
using Noodles.Rendering;
using Noodles.IO;
using Noodles;

namespace Noodles.Rendering
{
    public class PackedImage 
    {
        public PackedImage ()
        {
        }

        public static PackedImage Create(string name)
        {
            PackedImage p = new PackedImage();
            p.Initialize(name);
            return p;
        }

        public bool Initialize (PackedImage src, int pid)
		{
			return false;
		}

		/// <summary>
		/// Opens name plus ".pck" and disposes the stream in finally, so it is closed on success,
		/// on failure and on an exception.
		/// </summary>
		public bool Initialize (string name)
		{
			Stream s = FileStream.OpenResource(name + ".pck");
			
			try
			{
				return Initialize(s);
			}
			finally
			{
				if (s != null)
				{
					s.Dispose();
				}
			}
		}

		public bool Initialize (Stream stream)
		{
			m_image = Image.GetImage(stream, 1.0f );

	
			if (m_image != null)
			{
				if (FindOurChunk(stream))
				{
					BinaryReader reader = new BinaryReader(stream);
					
					m_pid = 0;
					
					// A shared size table: frames refer to it by index instead of storing their
					// own logical size.
					int numWidths = reader.Read7BitEncoded();
					int[] widths = new int[numWidths];
					int[] heights = new int[numWidths];
					int i;
					for (i = 0; i < numWidths; i++)
					{
						widths[i] = reader.Read7BitEncoded();
						heights[i] = reader.Read7BitEncoded();
					}
					int numPacks = reader.Read7BitEncoded();
					m_framesWide = new int[numPacks];
					m_framesHigh = new int[numPacks];
					m_startFrame = new int[numPacks];
					int startFrame = 0;
					for (int j = 0; j < numPacks; j++)
					{
						// Each pack's name string is read only to move the stream forward, then
						// thrown away.
						reader.ReadString();
						m_framesWide[j] = reader.Read7BitEncoded();
						m_framesHigh[j] = reader.Read7BitEncoded();
						// Start frames add up grid sizes, so packs of 4×2 and 3×1 start at frames
						// 0 and 8; pack 0 keeps the array default of 0.
						if (j > 0) 
						{
							startFrame += m_framesWide[j - 1] * m_framesHigh[j - 1];
							m_startFrame[j] = startFrame;
						}
					}
					m_numFrames = reader.Read7BitEncoded();
					m_frameWidths = new float[m_numFrames];
					m_frameHeights = new float[m_numFrames];
					m_xs = new float[m_numFrames];
					m_ys = new float[m_numFrames];
					m_widths = new float[m_numFrames];
					m_heights = new float[m_numFrames];
					m_tops = new float[m_numFrames];
					m_lefts = new float[m_numFrames];
					m_rotations = new int[m_numFrames];
					for (int k = 0; k < m_numFrames; k++)
					{
						int flags = reader.Read7BitEncoded();
						// Bit 7 clear means a full record. Bit 7 set means a copy of an earlier
						// frame's size and source rectangle, with a rotation in the low three
						// bits; for example, flags 0x83 copies with rotation 3.
						if ((flags >> 7 & 1) == 0)
						{
							int widthIndex = reader.Read7BitEncoded();
							m_frameWidths[k] = widths[widthIndex];
							m_frameHeights[k] = heights[widthIndex];
							m_xs[k] = reader.Read7BitEncoded();
							m_ys[k] = reader.Read7BitEncoded();
							m_widths[k] = reader.Read7BitEncoded();
							m_heights[k] = reader.Read7BitEncoded();
						}
						else
						{
							// firstFrame must name a frame already read, since entries not yet
							// read are still zero.
							int firstFrame = reader.Read7BitEncoded();
							m_rotations[k] = flags & 7;
							m_frameWidths[k] = m_frameWidths[firstFrame];
							m_frameHeights[k] = m_frameHeights[firstFrame];
							m_xs[k] = m_xs[firstFrame];
							m_ys[k] = m_ys[firstFrame];
							m_widths[k] = m_widths[firstFrame];
							m_heights[k] = m_heights[firstFrame];
						}
						// Every frame, whether full or copied, ends with its own top and left.
						m_tops[k] = reader.Read7BitEncoded();
						m_lefts[k] = reader.Read7BitEncoded();
					}
					return true;
				}
				else
				{
					// Without the chunk, one pack of one frame covers the whole image. The frame
					// size is the image size times its scaling, and the source rectangle is the
					// full texture.
					m_numFrames = 1;
					m_pid = 0;
					m_framesWide = new int[1];
					m_framesHigh = new int[1];
					m_startFrame = new int[1];
					m_frameWidths = new float[m_numFrames];
					m_frameHeights = new float[m_numFrames];
					m_xs = new float[m_numFrames];
					m_ys = new float[m_numFrames];
					m_widths = new float[m_numFrames];
					m_heights = new float[m_numFrames];
					m_tops = new float[m_numFrames];
					m_lefts = new float[m_numFrames];
					m_rotations = new int[m_numFrames];

					m_frameWidths[0] = m_image.GetWidth()* m_image.GetScaling();
					m_frameHeights[0] = m_image.GetHeight()* m_image.GetScaling();
					m_xs[0]=(0);
					m_ys[0]=(0);
					m_widths[0]=(m_image.GetTextureWidth());
					m_heights[0]=(m_image.GetTextureHeight());
					m_tops[0]=(0);
					m_lefts[0]=(0);
					m_rotations[0]=(0);
					m_framesWide[0]=(1);
					m_framesHigh[0]=(1);
					m_startFrame[0]=(0);
					
					return true;
				}
			}
			return false;
		}

		const int IEND = 0x49454E44;
		private const int cpCk = 0x6370436B;
		
		/// <summary>
		/// Compares element by element over n positions and returns -1 or 1 at the first
		/// difference, else 0. Positions past the end of either array are ignored, so a shorter
		/// array can compare equal.
		/// </summary>
		private int compare(int[] a, int[] b, int n) 
		{
			for (int i = 0; i < n; i++) 
			{
				if (i < a.Length && i < b.Length)
				{
					if (a[i] < b[i]) 
					{
						return -1;
					}
					else if (a[i] > b[i]) 
					{
						return 1;
					}
				}
				
			}
			return 0;
		}

		// Read the 8-byte signature and find the 'cpCk' chunk
		private bool FindOurChunk (Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			bool found, done;
			int[] pngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			int[] signature = new int[8];
	
			found = false;
			done = false;
			
			// The first eight values must match the PNG signature, or the scan is skipped and no
			// chunk is found.
			for (int i = 0; i < 8; i++)
				signature[i] = reader.Read();
			
			if (compare(signature, pngSignature, 8) == 0)
			{
				while (!found && !done) 
				{
						int len, type;
					if ((len = reader.ReadInt32()) == -1)
					{
						done = true;
					}
					if ((type = reader.ReadInt32()) == -1) 
					{
						done = true;
					}
					if (type == IEND) 
					{
						done = true;
					}
					else if (type == cpCk) 
					{
						// On a match, the stream is left just past the chunk type, at the start of
						// the chunk data that Initialize then reads.
						found = true;
					}				
				
					if (!found && !done)
					{
						// Skips the chunk data plus its 4-byte CRC, as in the PNG chunk layout, to
						// reach the next chunk's length.
						stream.Seek(len + 4, SeekOrigin.Current);
					}
				}
			}
	
			return found;
		}

        /// <summary>
        /// The index is the pack's start, plus animation rows of framesWide, plus frame; in a pack
        /// starting at 8 with 3 frames per row, animation 1 frame 2 is frame 13.
        /// </summary>
        public float GetLeft(int animation, int frame)
		{
			return GetLeft(m_startFrame[m_pid] + frame + (animation * m_framesWide[m_pid]));
		}

        public float GetLeft(int index)
		{
			return m_lefts[index];
		}

        public float GetTop(int animation, int frame)
		{
			return GetTop(m_startFrame[m_pid] + frame + (animation * m_framesWide[m_pid]));
		}

        public float GetTop(int index)
		{
			return m_tops[index];
		}

        /// <summary>
        /// Same lookup, but against an explicit pack id instead of m_pid.
        /// </summary>
        public float GetWidth(int id, int animation, int frame)
		{
			return GetWidth(m_startFrame[id] + frame + (animation * m_framesWide[id]));
		}

        public float GetWidth(int animation, int frame)
		{
			return GetWidth(m_startFrame[m_pid] + frame + (animation * m_framesWide[m_pid]));
		}

        public float GetWidth(int index)
		{
			return m_widths[index];
		}

        public float GetHeight(int id, int animation, int frame)
		{
			return GetHeight(m_startFrame[id] + frame + (animation * m_framesWide[id]));
		}

        public float GetHeight(int animation, int frame)
		{
			return GetHeight(m_startFrame[m_pid] + frame + (animation * m_framesWide[m_pid]));
		}
        
        public float GetHeight(int index)
		{
			return m_heights[index];
		}

        public float GetFrameWidth()
		{
			return m_frameWidths[m_pid];
		}

        public float GetFrameHeight()
		{
			return m_frameHeights[m_pid];
		}

        public int GetFramesWide()
		{
			return m_framesWide[m_pid];
		}

        public int GetFramesHigh()
		{
			return m_framesHigh[m_pid];
		}
        
        /// <summary>
        /// Returns the same flat index the getters compute, so the result can be passed to the
        /// single-index overloads.
        /// </summary>
        public int GetFrameIndex(int animation, int frame)
		{
			return m_startFrame[m_pid] + (animation * m_framesWide[m_pid]) + frame;
		}

		internal int[] m_framesWide;
		internal int[] m_framesHigh;
		internal int[] m_startFrame;
		/// <summary>
		/// Logical size of each frame, taken from the shared size table; m_xs through m_heights
		/// hold each frame's rectangle within the texture.
		/// </summary>
		internal float[] m_frameWidths;
		internal float[] m_frameHeights;
		internal float[] m_xs;
		internal float[] m_ys;
		internal float[] m_widths;
		internal float[] m_heights;
		internal float[] m_lefts;
		internal float[] m_tops;
		internal int[] m_rotations;
		internal int m_numFrames = 0;
		
		internal Image m_image;
		
		internal int m_pid = 0;
        
    }
}
