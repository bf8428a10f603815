using System;
using System.Collections.Generic;
using System.IO;

namespace ContentGen
{
	/// <summary>
	/// SpriteFont XNB whose glyphs are plain cells (an outlined box per character) with real
	/// advance widths: the Helvetica metrics (1/1000 em) for ASCII 32..126. Size is in points;
	/// pixels = points * 96 / 72 as the XNA font processor does. Unknown characters draw as '?'.
	/// </summary>
	public static class FontWriter
	{
		static readonly int[] Widths =
		{
			278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,	// space ! " # $ % & ' ( ) * + , - . /
			556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,	// 0-9 : ; < = > ?
			1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,	// @ A-O
			667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,	// P-Z [ \ ] ^ _
			333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,	// ` a-o
			556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584		// p-z { | } ~
		};

		public static byte[] SpriteFont(float points)
		{
			float px = points * 96f / 72f;
			int lineSpacing = (int)Math.Ceiling(px * 1.2f);
			int ascent = (int)Math.Round(px * 0.93f);
			int capHeight = (int)Math.Round(px * 0.72f);
			int xHeight = (int)Math.Round(px * 0.52f);
			int descent = Math.Max(1, (int)Math.Round(px * 0.21f));

			List<char> chars = new List<char>();
			List<int[]> bounds = new List<int[]>();
			List<int[]> cropping = new List<int[]>();
			List<float[]> kerning = new List<float[]>();

			// lay the cells out in rows 256 pixels wide
			int texW = 256, x = 0, y = 0, rowH = lineSpacing + 1;
			for (int c = 32; c < 127; c++)
			{
				int advance = Math.Max(2, (int)Math.Round(Widths[c - 32] * px / 1000f));
				int w = Math.Max(1, advance - 2);
				int top, h;
				if (c == ' ') { top = ascent; h = 1; }
				else if (char.IsLower((char)c))
				{
					bool tall = "bdfhklt".IndexOf((char)c) >= 0;
					bool low = "gjpqy".IndexOf((char)c) >= 0;
					top = ascent - (tall ? capHeight : xHeight);
					h = (tall ? capHeight : xHeight) + (low ? descent : 0);
				}
				else if (",.;:_".IndexOf((char)c) >= 0) { top = ascent - 2; h = 2 + ("_,;".IndexOf((char)c) >= 0 ? 1 : 0); }
				else if ("-~=+*^'\"`".IndexOf((char)c) >= 0) { top = ascent - capHeight; h = Math.Max(2, xHeight / 2); }
				else { top = ascent - capHeight; h = capHeight + ("()[]{}|/\\@$Q".IndexOf((char)c) >= 0 ? descent : 0); }
				if (x + w + 1 > texW) { x = 0; y += rowH; }
				chars.Add((char)c);
				bounds.Add(new int[] { x, y, w, h });
				cropping.Add(new int[] { 0, top, w, h });
				kerning.Add(new float[] { 1, w, advance - w - 1 });
				x += w + 1;
			}
			int texH = 1;
			while (texH < y + rowH) texH *= 2;

			byte[] rgba = new byte[texW * texH * 4];
			for (int i = 0; i < chars.Count; i++)
			{
				if (chars[i] == ' ') continue;
				int[] b = bounds[i];
				for (int yy = 0; yy < b[3]; yy++)
					for (int xx = 0; xx < b[2]; xx++)
					{
						bool edge = xx == 0 || yy == 0 || xx == b[2] - 1 || yy == b[3] - 1;
						if (!edge) continue;
						int o = ((b[1] + yy) * texW + b[0] + xx) * 4;
						rgba[o] = rgba[o + 1] = rgba[o + 2] = rgba[o + 3] = 255;
					}
			}

			string listRect = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553]]";
			string listChar = "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]";
			string listVec3 = "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553]]";
			Xnb x2 = new Xnb(Xnb.SpriteFontReader, Xnb.Texture2DReader, listRect, "Microsoft.Xna.Framework.Content.RectangleReader",
				listChar, "Microsoft.Xna.Framework.Content.CharReader", listVec3, "Microsoft.Xna.Framework.Content.Vector3Reader");
			BinaryWriter w2 = x2.Body;
			x2.ReaderIndex(Xnb.SpriteFontReader);
			x2.ReaderIndex(Xnb.Texture2DReader);
			Xnb.WriteTexturePayload(w2, texW, texH, rgba);
			x2.ReaderIndex(listRect);
			WriteRects(w2, bounds);
			x2.ReaderIndex(listRect);
			WriteRects(w2, cropping);
			x2.ReaderIndex(listChar);
			w2.Write(chars.Count);
			foreach (char c in chars) w2.Write(c);
			w2.Write(lineSpacing);
			w2.Write(0f);
			x2.ReaderIndex(listVec3);
			w2.Write(kerning.Count);
			foreach (float[] k in kerning) { w2.Write(k[0]); w2.Write(k[1]); w2.Write(k[2]); }
			w2.Write((byte)1);
			w2.Write('?');
			return x2.ToArray();
		}

		static void WriteRects(BinaryWriter w, List<int[]> rects)
		{
			w.Write(rects.Count);
			foreach (int[] r in rects) { w.Write(r[0]); w.Write(r[1]); w.Write(r[2]); w.Write(r[3]); }
		}
	}
}
