using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ContentGen
{
	/// <summary>
	/// dotnet ContentGen.dll &lt;Content source folder&gt; &lt;output Content folder&gt;
	///
	/// Turns the readable sources in 002_ShuffleBowling/Content into the binary forms the game
	/// loads: Text/*.xml -> .xnb string tables, placeholders.txt -> textures, packed images,
	/// silent sounds and fonts, Models/*.xml -> .pod, Menus/*.xml -> .xnb, levels.xml -> the
	/// challenge level PNGs. The plain text files the code reads as they are (config.xml,
	/// shopdata.xml) are copied by the game's project file.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: ContentGen <content source dir> <output content dir>");
				return 2;
			}
			Generate(args[0], args[1]);
			return 0;
		}

		public static void Generate(string src, string dst)
		{
			foreach (string f in Directory.GetFiles(Path.Combine(src, "Text"), "*.xml"))
			{
				Save(dst, "Text/" + Path.GetFileNameWithoutExtension(f) + ".xnb", Xnb.StringDictionary(ReadItems(f)));
			}
			Placeholders(src, dst);
			foreach (string f in Directory.GetFiles(Path.Combine(src, "Models"), "*.xml"))
			{
				Save(dst, "Models/" + Path.GetFileNameWithoutExtension(f) + ".pod", ModelSource.Build(f));
			}
			foreach (string f in Directory.GetFiles(Path.Combine(src, "Menus"), "*.xml"))
			{
				Save(dst, "Menus/" + Path.GetFileNameWithoutExtension(f) + ".xnb", MenuWriter.Write(File.ReadAllText(f)));
			}
			Levels.Generate(Path.Combine(src, "levels.xml"), (path, bytes) => Save(dst, path, bytes));
		}

		/// <summary>Item/Key/Value pairs in file order (the XnaContent dictionary layout).</summary>
		public static List<KeyValuePair<string, string>> ReadItems(string file)
		{
			return XElement.Load(file).Descendants("Item")
				.Select(i => new KeyValuePair<string, string>(i.Element("Key").Value, i.Element("Value").Value)).ToList();
		}

		/// <summary>
		/// placeholders.txt, one asset a line ('#' starts a comment):
		///   sound   &lt;path&gt;                                   silent SoundEffect
		///   texture &lt;path&gt; &lt;w&gt;x&lt;h&gt; &lt;AARRGGBB&gt;              plain-colour Texture2D
		///   packed  &lt;path&gt; &lt;w&gt;x&lt;h&gt; &lt;cols&gt;x&lt;rows&gt; &lt;AARRGGBB&gt;  PNG + cpCk frame table (.pck)
		///   font    &lt;path&gt; &lt;points&gt;                          SpriteFont of 5x7 bitmap letters
		///   fontlist &lt;path&gt; &lt;name&gt;...                       the engine's font list (FontManager)
		/// A path may hold {a,b,c} to name several assets at once.
		/// </summary>
		static void Placeholders(string src, string dst)
		{
			foreach (string raw in File.ReadAllLines(Path.Combine(src, "placeholders.txt")))
			{
				string line = raw.Split('#')[0].Trim();
				if (line.Length == 0) continue;
				string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (p[0] == "font")
				{
					// the path may hold spaces ("Fonts/Segoe WP_12"); the size is the last word
					p = new[] { p[0], string.Join(" ", p.Skip(1).Take(p.Length - 2)), p[p.Length - 1] };
				}
				foreach (string path in Expand(p[1]))
				{
					switch (p[0])
					{
						case "sound":
							Save(dst, path + ".xnb", Xnb.SilentSound(100));
							break;
						case "texture":
							int[] s = Pair(p[2]);
							Save(dst, path + ".xnb", Xnb.Texture(s[0], s[1], PngWriter.Fill(s[0], s[1], Colour(p[3]))));
							break;
						case "packed":
							int[] fs = Pair(p[2]), n = Pair(p[3]);
							Save(dst, path + ".pck", PngWriter.Packed(fs[0], fs[1], n[0], n[1], Colour(p[4])));
							break;
						case "font":
							Save(dst, path + ".xnb", FontWriter.SpriteFont(float.Parse(p[2], CultureInfo.InvariantCulture)));
							break;
						case "fontlist":
							Save(dst, path + ".xnb", Xnb.FontList(string.Join(" ", p.Skip(2)).Split(',').Select(x => x.Trim()).ToList()));
							break;
						default:
							throw new InvalidDataException("placeholders.txt: unknown kind " + p[0]);
					}
				}
			}
		}

		static IEnumerable<string> Expand(string path)
		{
			int a = path.IndexOf('{'), b = path.IndexOf('}');
			if (a < 0) return new[] { path };
			return path.Substring(a + 1, b - a - 1).Split(',').Select(x => path.Substring(0, a) + x + path.Substring(b + 1));
		}

		static int[] Pair(string s)
		{
			return s.Split('x').Select(int.Parse).ToArray();
		}

		static uint Colour(string s)
		{
			return uint.Parse(s, NumberStyles.HexNumber);
		}

		static void Save(string dst, string path, byte[] bytes)
		{
			string full = Path.Combine(dst, path);
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllBytes(full, bytes);
		}
	}
}
