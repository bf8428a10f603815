using System;
using System.Collections.Generic;
using System.IO;

namespace ContentGen
{
	/// <summary>
	/// SpriteFont XNB whose glyphs are drawn from a 5x7 bitmap table, scaled to cells with real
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

		// 5x7 glyphs for ASCII 32..126: seven rows a character, each two hex digits (0x10 is the
		// leftmost column). The characters in Lowered stand two rows lower, in the descent.
		static readonly string Glyphs =
			"00000000000000040404040400040A0A0A000000000A0A1F0A1F0A0A040F140E051E04181902040813030C12140815120D04040000000000" +	// space ! " # $ % & '
			"02040808080402080402020204080004150E1504000004041F0404000000000C0C04080000001F00000000000000000C0C00010204081000" +	// ( ) * + , - . /
			"0E11131519110E040C040404040E0E11010204081F1F02040201110E02060A121F02021F101E0101110E0608101E11110E1F010204080808" +	// 0 1 2 3 4 5 6 7
			"0E11110E11110E0E11110F01020C000C0C00000C0C0C0C000C0C04080204081008040200001F001F0000080402010204080E110102040004" +	// 8 9 : ; < = > ?
			"0E11171517100F0E11111F1111111E11111E11111E0E11101010110E1C12111111121C1F10101E10101F1F10101E1010100E11101711110F" +	// @ A B C D E F G
			"1111111F1111110E04040404040E0702020202120C111214181412111010101010101F111B1515111111111119151311110E11111111110E" +	// H I J K L M N O
			"1E11111E1010100E11111115120D1E11111E1412110F10100E01011E1F0404040404041111111111110E11111111110A041111111515150A" +	// P Q R S T U V W
			"11110A040A111111110A040404041F01020408101F0E08080808080E001008040201000E02020202020E040A11000000000000000000001F" +	// X Y Z [ \ ] ^ _
			"0804000000000000000E010F110F1010161911111E00000E1010110E01010D1311110F00000E111F100E06080E080808080F1111110F010E" +	// ` a b c d e f g
			"1010161911111104000C0404040E0200060202120C101012141814120C04040404040E00001A151511110000161911111100000E1111110E" +	// h i j k l m n o
			"1E1111111E10100F1111110F01010000161810101000000E100E011E04040E040404060000111111130D00001111110A040000111115150A" +	// p q r s t u v w
			"0000110A040A11111111110F010E00001F0204081F02040408040402040404040404040804040204040800000815020000";	// x y z { | } ~
		const string Lowered = ",;gpqy";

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
					bool tall = "bdfhijklt".IndexOf((char)c) >= 0;
					bool low = "gjpqy".IndexOf((char)c) >= 0;
					top = ascent - (tall ? capHeight : xHeight);
					h = (tall ? capHeight : xHeight) + (low ? descent : 0);
				}
				else { top = ascent - capHeight; h = capHeight + ("()[]{}|/\\@$Q,;".IndexOf((char)c) >= 0 ? descent : 0); }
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
				DrawGlyph(rgba, texW, bounds[i], cropping[i][1] - (ascent - capHeight), capHeight, descent, chars[i]);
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

		/// <summary>
		/// Draws c's glyph into the cell b (x, y, w, h) of the texture, whose top row lies gy0 pixels
		/// below the cap line: the seven rows fill the cap height, the two below it the descent. The
		/// inked columns are scaled to at most 1.3 times a row's height and centred across the cell.
		/// </summary>
		static void DrawGlyph(byte[] rgba, int texW, int[] b, int gy0, int capHeight, int descent, char c)
		{
			int[] rows = new int[9];
			int shift = Lowered.IndexOf(c) >= 0 ? 2 : 0, ink = 0;
			for (int r = 0; r < 7; r++)
			{
				rows[r + shift] = Convert.ToInt32(Glyphs.Substring((c - 32) * 14 + r * 2, 2), 16);
				ink |= rows[r + shift];
			}
			int first = 0, last = 4;
			while ((ink & (0x10 >> first)) == 0) first++;
			while ((ink & (0x10 >> last)) == 0) last--;
			int n = last - first + 1;
			float sx = Math.Min(b[2] / (float)n, 1.3f * capHeight / 7f), off = (b[2] - n * sx) / 2;
			for (int yy = 0; yy < b[3]; yy++)
			{
				float gy = gy0 + yy + 0.5f;
				int row = rows[gy < capHeight ? (int)(gy * 7 / capHeight) : 7 + (int)((gy - capHeight) * 2 / descent)];
				for (int xx = 0; xx < b[2]; xx++)
				{
					// the column under the pixel's centre and, where the glyph is squeezed, every
					// column whose centre falls in the pixel
					float a = (xx - off) / sx, e = (xx + 1 - off) / sx;
					bool on = Inked(row, first + (int)Math.Floor((a + e) / 2));
					for (int col = (int)Math.Ceiling(a - 0.5f); col + 0.5f < e; col++) on |= Inked(row, first + col);
					if (!on) continue;
					int o = ((b[1] + yy) * texW + b[0] + xx) * 4;
					rgba[o] = rgba[o + 1] = rgba[o + 2] = rgba[o + 3] = 255;
				}
			}
		}

		static bool Inked(int row, int col)
		{
			return col >= 0 && col < 5 && (row & (0x10 >> col)) != 0;
		}

		static void WriteRects(BinaryWriter w, List<int[]> rects)
		{
			w.Write(rects.Count);
			foreach (int[] r in rects) { w.Write(r[0]); w.Write(r[1]); w.Write(r[2]); w.Write(r[3]); }
		}
	}
}
