/*
 * Wraps one font for measuring text: either a SpriteFont, or a bitmap font read from a PNG-based
 * packed image whose character list is stored in a custom chunk. The constructor used sets
 * IsSystemFont, and every metric method branches on it. SpriteFont sizes come from MeasureString.
 * Bitmap sizes come from per-frame sizes in Image, looked up by the character's index in
 * m_bitmapCharset. SpriteFont string widths are cached per (text, offset, length) in measurements,
 * with the reusable key used for lookups and the nested Text type supplying equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Noodles.Rendering;

namespace Noodles.Font
{
    public class FontObject
    {
        /// <summary>
        /// Only GetHeight applies this; the width and ascent methods return unscaled values.
        /// </summary>
        internal float m_scale = 1.0f;

        private FontManager m_fontEngine;
        internal float m_maxHeight;
        internal float m_spaceWidth;
        internal string m_bitmapCharset = "";
        private FontDescription m_description;

        internal SpriteFont SpriteFont { get; private set; }

        internal PackedImage Image { get; private set; }

        internal bool IsSystemFont { get; private set; }

        /// <summary>
        /// Entries are added on each new SpriteFont measurement and never removed by this class.
        /// </summary>
        private Dictionary<Text, float> measurements = new Dictionary<Text, float>();
        /// <summary>
        /// Reused for every lookup so a cache hit allocates nothing; it is never stored as a
        /// dictionary key, because its fields are overwritten on the next call.
        /// </summary>
        private Text key = new Text();

        #region Constructors/Destructors
        internal FontObject(FontManager engine, SpriteFont spriteFont, FontDescription description, float scale)
        {
            m_fontEngine = engine;
            this.SpriteFont = spriteFont;
            m_scale = scale;
            m_description = description;
            IsSystemFont = true;
            m_maxHeight = spriteFont.LineSpacing;
            m_spaceWidth = spriteFont.Spacing;
        }

        internal FontObject(FontManager engine, Noodles.IO.Stream stream, FontDescription description, float scale)
        {
            m_fontEngine = engine;
            m_scale = scale;
            m_description = description;
            IsSystemFont = false;

            Image = new PackedImage();
            Image.Initialize(stream);

            Noodles.IO.BinaryReader reader = new Noodles.IO.BinaryReader(stream);
            // Rewinding makes the chunk scan start at the file signature, wherever
            // Image.Initialize left the position. This reader and the one in FindOurChunk share
            // the stream position, so ReadString reads from where the scan stopped.
            stream.Seek(0, Noodles.IO.SeekOrigin.Begin);

            // If no cfNt chunk is found, m_bitmapCharset stays empty, so no character is drawn and
            // each measures zero.
            if (FindOurChunk(stream))
            {
                m_bitmapCharset = reader.ReadString();
            }

            /*
             * Calculate the maximum height of a character and the
             * space width in the bitmap font
             */
            m_maxHeight = 0;
            // Starts high so the first frame sets the minimum. With frames whose left+width are 8
            // and 11, the minimum is 8, and adding half makes it 12. With zero frames the loop
            // never runs and the space width ends at 15000.
            m_spaceWidth = 10000;

            for (int i = 0; i < Image.GetFramesWide(); i++)
            {
                // Both sums include the frame's offset, so they reach the far edge of the glyph
                // rather than giving just its size.
                m_spaceWidth = Math.Min(m_spaceWidth, Image.GetLeft(i) + Image.GetWidth(i));
                m_maxHeight = Math.Max(m_maxHeight, Image.GetTop(i) + Image.GetHeight(i));
            }
            m_spaceWidth += m_spaceWidth / 2.0f;
        }
        #endregion

        #region FontObject methods
        internal bool Initialize()
        {
            return true; // call any asset intialization here
        }

        public string GetFontName()
        {
            return m_description.Name;
        }

        public void SetScale(float scale)
        {
            m_scale = scale;
        }

        public float GetScale()
        {
            return m_scale;
        }

        public float GetAscent()
        {
            return m_maxHeight;
        }

        public float GetDescent()
        {
            return 0;
        }

        public float GetLeading()
        {
            return 0;
        }

        public float GetHeight()
        {
            return m_maxHeight * m_scale;
        }

        /// <summary>
        /// SpriteFonts use MeasureString. Bitmap fonts give whitespace the derived m_spaceWidth and
        /// any other character the width of the frame at its charset index, or 0 when the character
        /// is not in the charset.
        /// </summary>
        public float GetCharWidth(char ch)
        {
            if (IsSystemFont)
            {
                return SpriteFont.MeasureString(ch.ToString()).X;
            }
            else
            {
                if (WordWrapping.IsSpace(ch))
                {
                    return m_spaceWidth;
                }
                else
                {
                    // The charset position is used directly as the frame index into Image, so the
                    // charset must list characters in frame order.
                    int index = m_bitmapCharset.IndexOf(ch);
                    if (index >= 0)
                    {
                        return Image.GetWidth(index);
                    }
                }
                return 0;
            }
        }

        public float GetStringWidth(string text, int offset, int length)
        {
            if (IsSystemFont)
            {

                // Only the reusable key is filled here; a match returns the cached width without
                // measuring.
                key.offset = offset;
                key.length = length;
                key.text = text;
                if (measurements.ContainsKey(key))
                {
                    return measurements[key];
                }

                string sub;
                // Skipping Substring when the whole string is asked for avoids a copy.
                if ((offset == 0) && (length == text.Length))
                {
                    sub = text;
                }
                else
                {
                    sub = text.Substring(offset, length);
                }

                Vector2 siz = SpriteFont.MeasureString(sub);
                // A fresh Text is stored because key is overwritten on later calls. Storing key
                // itself would change the entry's fields after insertion and lose it from its hash
                // bucket.
                Text t = new Text(text, offset, length);
                measurements.Add(t, siz.X);
                return siz.X;
            }
            else
            {
                // Bitmap widths are summed per character with no caching; spaces and unknown
                // characters follow GetCharWidth.
                float res = 0;
                for (int i = 0; i < length; i++)
                {
                    res += GetCharWidth(text[offset + i]);
                }
                return res;
            }
        }

        /// <summary>
        /// Walks PNG chunks (length, type, data, CRC) looking for the cfNt chunk. Returns true with
        /// the stream at the start of that chunk's data. Returns false if the first eight bytes
        /// differ from the signature, if IEND is reached, or if a read returns -1.
        /// </summary>
        private bool FindOurChunk(Noodles.IO.Stream stream)
        {
            Noodles.IO.BinaryReader reader = new Noodles.IO.BinaryReader(stream);

            bool found, eof;

            long[] siggy = { 137, 80, 78, 71, 13, 10, 26, 10 };
            long[] vals = new long[8];

            found = false;
            eof = false;

            // Check for a png signature
            bool match = true;
            for (int i = 0; i < 8; i++)
            {
                vals[i] = reader.Read();
                if (vals[i] != siggy[i])
                {
                    match = false;
                }
            }

            if (match)
            {
                // If it's been established that this is a png
                while (!found && !eof)
                {
                    int chunkLength;

                    // Grab chunk size
                    if ((chunkLength = reader.ReadInt32()) == -1)
                    {
                        eof = true;
                    }

                    // Grab chunk type
                    int type;
                    if ((type = reader.ReadInt32()) == -1)
                    {
                        eof = true;
                    }

                    int IEND = 0x49454E44;
                    int cfNt = 0x63664E74;

                    if (type == IEND)
                    {
                        eof = true;
                    }
                    else if (type == cfNt)
                    {
                        found = true;
                    }

                    // Keep seeking
                    if (!found && !eof)
                    {
                        // Skips the chunk data plus its 4-byte CRC, landing on the next chunk's
                        // length field.
                        stream.Seek(chunkLength + 4, Noodles.IO.SeekOrigin.Current);
                    }
                }
            }
            return found;
        }
        #endregion

        /// <summary>
        /// Value-equality key for the SpriteFont width cache: two keys match when offset, length
        /// and string contents are all equal.
        /// </summary>
        internal class Text
        {
            public String text;
            public int offset;
            public int length;

            public Text()
            {
            }

            public Text(String _text, int _offset, int _length) :
                this()
            {
                this.text = _text;
                this.offset = _offset;
                this.length = _length;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                if (!(obj is Text))
                    return false;

                Text instance = obj as Text;
                if (this.offset != instance.offset)
                    return false;

                if (this.length != instance.length)
                    return false;

                // String != compares contents, so equal text held in different string instances
                // still matches.
                if (this.text != instance.text)
                    return false;

                return true;
            }

            public override int GetHashCode()
            {
                return offset.GetHashCode() ^ length.GetHashCode() ^ text.GetHashCode();
            }
        }
    }
}
