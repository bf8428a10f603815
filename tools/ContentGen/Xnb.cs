/*
 * Builds XNB files for test content in memory. An Xnb is given its type readers up front, and the
 * caller writes each object's reader index and payload into Body. ToArray then wraps that body
 * with the fixed header and the reader table. The static helpers do this for textures, silent
 * sound effects, string dictionaries and the engine's font list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
	/// <summary>
	/// XNB container as MonoGame's ContentManager reads it: "XNB", platform 'm' (WP7), version 5,
	/// no compression, the reader list, no shared resources, then the primary object.
	/// All numbers little-endian; counts and reader indices 7-bit encoded.
	/// </summary>
	public class Xnb
	{
		/// <summary>
		/// Assembly-qualified suffixes for reader type names, so each name also identifies the
		/// assembly that holds the reader.
		/// </summary>
		const string XnaSuffix = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
		const string XnaCoreSuffix = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
		const string MsCorlib = "mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

		public static readonly string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader" + XnaSuffix;
		public static readonly string SoundEffectReader = "Microsoft.Xna.Framework.Content.SoundEffectReader" + XnaCoreSuffix;
		public static readonly string SpriteFontReader = "Microsoft.Xna.Framework.Content.SpriteFontReader" + XnaSuffix;
		public static readonly string StringReader = "Microsoft.Xna.Framework.Content.StringReader";
		public static readonly string StringDictionaryReader = "Microsoft.Xna.Framework.Content.DictionaryReader`2[[System.String, " + MsCorlib + "],[System.String, " + MsCorlib + "]]";
		public static readonly string FontManagerReader = "Noodles.Font.FontManagerReader, Noodles";

		readonly List<string> m_readers = new List<string>();
		readonly MemoryStream m_body = new MemoryStream();
		/// <summary>
		/// Body writes strings as UTF-8 with a 7-bit length prefix; its stream is read only by
		/// ToArray.
		/// </summary>
		public readonly BinaryWriter Body;

		public Xnb(params string[] readers)
		{
			m_readers.AddRange(readers);
			Body = new BinaryWriter(m_body, Encoding.UTF8);
		}

		/// <summary>Index (1-based) of a listed reader, as written before an object.</summary>
		public void ReaderIndex(string reader)
		{
			// IndexOf is 0-based, hence the +1; a reader not in the list gives -1 + 1 = 0.
			Body.Write7BitEncodedInt(m_readers.IndexOf(reader) + 1);
		}

		public byte[] ToArray()
		{
			MemoryStream head = new MemoryStream();
			BinaryWriter w = new BinaryWriter(head, Encoding.UTF8);
			// Reader table: the count, then each name with an Int32 reader version of 0, then a
			// shared-resource count of 0.
			w.Write7BitEncodedInt(m_readers.Count);
			foreach (string r in m_readers)
			{
				w.Write(r);
				w.Write(0);
			}
			w.Write7BitEncodedInt(0);
			w.Flush();
			// Both writers are flushed so their streams hold every byte before the lengths are
			// used.
			Body.Flush();

			MemoryStream file = new MemoryStream();
			BinaryWriter f = new BinaryWriter(file);
			f.Write(Encoding.ASCII.GetBytes("XNBm"));
			f.Write((byte)5);
			f.Write((byte)0);
			// The total size includes the 10-byte fixed header: 4 magic, 1 version, 1 flags and 4
			// size bytes.
			f.Write(10 + (int)head.Length + (int)m_body.Length);
			f.Write(head.ToArray());
			f.Write(m_body.ToArray());
			return file.ToArray();
		}

		// ====================================================================================
		// payloads
		// ====================================================================================

		/// <summary>Texture2D, SurfaceFormat.Color, one level; rgba is width*height*4 bytes.</summary>
		public static void WriteTexturePayload(BinaryWriter w, int width, int height, byte[] rgba)
		{
			// Surface format 0, then width, height, one mip level, that level's byte count and its
			// bytes.
			w.Write(0);
			w.Write(width);
			w.Write(height);
			w.Write(1);
			w.Write(rgba.Length);
			w.Write(rgba);
		}

		public static byte[] Texture(int width, int height, byte[] rgba)
		{
			Xnb x = new Xnb(Texture2DReader);
			x.ReaderIndex(Texture2DReader);
			WriteTexturePayload(x.Body, width, height, rgba);
			return x.ToArray();
		}

		/// <summary>Silent 16-bit mono PCM at 22050 Hz.</summary>
		public static byte[] SilentSound(int milliseconds)
		{
			int rate = 22050;
			// Sample count from duration: 500 ms gives 22050*500/1000 = 11025 samples, or 22050
			// data bytes; integer division drops any fraction.
			int samples = rate * milliseconds / 1000;
			Xnb x = new Xnb(SoundEffectReader);
			x.ReaderIndex(SoundEffectReader);
			BinaryWriter w = x.Body;
			// An 18-byte WAVEFORMATEX header: PCM tag 1, 1 channel, the rate, a byte rate of
			// rate*2, block align 2, 16 bits and no extra bytes.
			w.Write(18);
			w.Write((short)1);
			w.Write((short)1);
			w.Write(rate);
			w.Write(rate * 2);
			w.Write((short)2);
			w.Write((short)16);
			w.Write((short)0);
			// The data length and zeroed samples, then loop start 0, the loop length in samples
			// and the duration in milliseconds.
			w.Write(samples * 2);
			w.Write(new byte[samples * 2]);
			w.Write(0);
			w.Write(samples);
			w.Write(milliseconds);
			return x.ToArray();
		}

		public static byte[] StringDictionary(IList<KeyValuePair<string, string>> items)
		{
			Xnb x = new Xnb(StringDictionaryReader, StringReader);
			// The dictionary count is a plain Int32; each key and value is an object preceded by
			// the StringReader index, which is 2 because that reader is listed second.
			x.ReaderIndex(StringDictionaryReader);
			x.Body.Write(items.Count);
			foreach (KeyValuePair<string, string> kv in items)
			{
				x.ReaderIndex(StringReader);
				x.Body.Write(kv.Key);
				x.ReaderIndex(StringReader);
				x.Body.Write(kv.Value);
			}
			return x.ToArray();
		}

		/// <summary>The engine's font list (Noodles.Font.FontManagerReader): Int32 count + strings.</summary>
		public static byte[] FontList(IList<string> names)
		{
			Xnb x = new Xnb(FontManagerReader);
			x.ReaderIndex(FontManagerReader);
			// The names follow the count as bare length-prefixed strings, with no reader index
			// before each.
			x.Body.Write(names.Count);
			foreach (string n in names)
			{
				x.Body.Write(n);
			}
			return x.ToArray();
		}
	}
}
