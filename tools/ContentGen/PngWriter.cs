using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Noodles.Rendering;

namespace ContentGen
{
	/// <summary>
	/// Plain RGBA PNG (8-bit, no interlace) with extra chunks placed before IEND:
	/// 'cpCk' (PackedImage frame table), 'cfNt' (bitmap font charset) or 'dLmx' (TableConfig XML).
	/// The engine's own Noodles.Rendering.PNG adds the chunks and saves the file (it writes every
	/// chunk's CRC-32).
	/// </summary>
	public static class PngWriter
	{
		public static byte[] Write(int width, int height, byte[] rgba, params (string type, byte[] data)[] extra)
		{
			MemoryStream ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });

			MemoryStream ihdr = new MemoryStream();
			WriteBE(ihdr, width);
			WriteBE(ihdr, height);
			ihdr.Write(new byte[] { 8, 6, 0, 0, 0 });
			Chunk(ms, "IHDR", ihdr.ToArray());

			MemoryStream raw = new MemoryStream();
			for (int y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				raw.Write(rgba, y * width * 4, width * 4);
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(zs);
			}
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", new byte[0]);

			ms.Position = 0;
			PNG png = new PNG(ms);
			foreach ((string type, byte[] data) in extra)
			{
				byte[] t = Encoding.ASCII.GetBytes(type);
				png.AddChunk(new PNG.Chunk(png, (t[0] << 24) | (t[1] << 16) | (t[2] << 8) | t[3], data));
			}
			MemoryStream file = new MemoryStream();
			png.Save(file);
			return file.ToArray();
		}

		// length, type and data; the CRC is left 0 here, PNG.Save writes it
		static void Chunk(Stream s, string type, byte[] data)
		{
			WriteBE(s, data.Length);
			s.Write(Encoding.ASCII.GetBytes(type));
			s.Write(data);
			WriteBE(s, 0);
		}

		static void WriteBE(Stream s, int v)
		{
			s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
		}

		// ====================================================================================
		// placeholder pictures
		// ====================================================================================

		/// <summary>A solid colour (0xAARRGGBB) premultiplied, as RGBA bytes.</summary>
		public static byte[] Fill(int width, int height, uint argb)
		{
			byte[] rgba = new byte[width * height * 4];
			for (int i = 0; i < width * height; i++) SetPixel(rgba, i, argb);
			return rgba;
		}

		public static void SetPixel(byte[] rgba, int i, uint argb)
		{
			uint a = argb >> 24;
			rgba[i * 4] = (byte)(((argb >> 16) & 0xFF) * a / 255);
			rgba[i * 4 + 1] = (byte)(((argb >> 8) & 0xFF) * a / 255);
			rgba[i * 4 + 2] = (byte)((argb & 0xFF) * a / 255);
			rgba[i * 4 + 3] = (byte)a;
		}

		/// <summary>
		/// A packed image (.pck): framesWide x framesHigh frames of w x h in one PNG, each frame a
		/// plain box of the colour with a one-pixel lighter border, animation rows getting lighter, and
		/// the 'cpCk' frame table, written with the engine's Noodles.IO.BinaryWriter (7-bit encoded
		/// numbers, the empty pack name as a 16-bit length).
		/// </summary>
		public static byte[] Packed(int w, int h, int framesWide, int framesHigh, uint argb)
		{
			int texW = w * framesWide, texH = h * framesHigh;
			byte[] rgba = new byte[texW * texH * 4];
			for (int row = 0; row < framesHigh; row++)
				for (int f = 0; f < framesWide; f++)
				{
					uint fill = Lighten(argb, row * 60 + f * 20);
					uint edge = Lighten(argb, 120);
					for (int yy = 0; yy < h; yy++)
						for (int xx = 0; xx < w; xx++)
						{
							bool border = xx == 0 || yy == 0 || xx == w - 1 || yy == h - 1;
							SetPixel(rgba, (row * h + yy) * texW + f * w + xx, border ? edge : fill);
						}
				}

			Noodles.IO.MemoryStream ck = new Noodles.IO.MemoryStream();
			Noodles.IO.BinaryWriter w2 = new Noodles.IO.BinaryWriter(ck);
			w2.Write7BitEncoded(1);
			w2.Write7BitEncoded(w); w2.Write7BitEncoded(h);
			w2.Write7BitEncoded(1);
			w2.WriteString("");
			w2.Write7BitEncoded(framesWide); w2.Write7BitEncoded(framesHigh);
			w2.Write7BitEncoded(framesWide * framesHigh);
			for (int row = 0; row < framesHigh; row++)
				for (int f = 0; f < framesWide; f++)
				{
					w2.Write7BitEncoded(0); w2.Write7BitEncoded(0);
					w2.Write7BitEncoded(f * w); w2.Write7BitEncoded(row * h); w2.Write7BitEncoded(w); w2.Write7BitEncoded(h);
					w2.Write7BitEncoded(0); w2.Write7BitEncoded(0);
				}
			return Write(texW, texH, rgba, ("cpCk", ck.ToArray()));
		}

		static uint Lighten(uint argb, int amount)
		{
			uint r = (uint)Math.Min(255, ((argb >> 16) & 0xFF) + amount);
			uint g = (uint)Math.Min(255, ((argb >> 8) & 0xFF) + amount);
			uint b = (uint)Math.Min(255, (argb & 0xFF) + amount);
			return (argb & 0xFF000000) | (r << 16) | (g << 8) | b;
		}
	}
}
