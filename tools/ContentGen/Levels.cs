using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ContentGen
{
	/// <summary>
	/// Content/levels.xml -> Levels/&lt;name&gt;.png: a 16x32 picture of the table (props as dots)
	/// carrying the level as TableConfig XML (the game's XmlSerializer layout) in a 'dLmx' chunk.
	/// Each &lt;Level&gt; lists "prop x z [degrees]" entries separated by ';'; y comes from &lt;Levels y&gt;.
	/// </summary>
	public static class Levels
	{
		public static void Generate(string file, Action<string, byte[]> save)
		{
			XElement root = XElement.Load(file);
			float y = (float)root.Attribute("y");
			foreach (XElement level in root.Elements("Level"))
			{
				TableConfig config = new TableConfig { Name = (string)level.Attribute("name") };
				foreach (string entry in level.Value.Split(';'))
				{
					string[] p = entry.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					config.Props.Add(new PropConfig
					{
						Name = p[0],
						X = float.Parse(p[1], CultureInfo.InvariantCulture),
						Y = y,
						Z = float.Parse(p[2], CultureInfo.InvariantCulture),
						R = p.Length > 3 ? int.Parse(p[3]) : 0,
					});
				}
				save("Levels/" + config.Name + ".png", Write(config));
			}
		}

		public static byte[] Write(TableConfig config)
		{
			MemoryStream xml = new MemoryStream();
			StreamWriter writer = new StreamWriter(xml, new UTF8Encoding(false));
			new XmlSerializer(typeof(TableConfig)).Serialize(writer, config);
			writer.Flush();

			// the thumbnail: x -2.54..2.54 -> 0..15, z 26..-31.5 -> 31..0
			int w = 16, h = 32;
			byte[] rgba = PngWriter.Fill(w, h, 0xFFC8A070);
			foreach (PropConfig p in config.Props)
			{
				int px = Math.Clamp((int)((p.X + 2.54f) / 5.08f * w), 0, w - 1);
				int py = Math.Clamp((int)((26f - p.Z) / 57.5f * h), 0, h - 1);
				uint c = p.Name.StartsWith("zone") ? 0xFF40A040u : p.Name == "coin" ? 0xFFF0C020u : 0xFF2060C0u;
				PngWriter.SetPixel(rgba, (h - 1 - py) * w + px, c);
			}
			return PngWriter.Write(w, h, rgba, ("dLmx", xml.ToArray()));
		}
	}

	/// <summary>The layout of ShuffleBowling.Game.TableConfig as its XmlSerializer writes it.</summary>
	[XmlRoot("TableConfig")]
	public class TableConfig
	{
		[XmlAttribute]
		public string Name = "awesome";

		public List<PropConfig> Props = new List<PropConfig>();
	}

	public class PropConfig
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public float X;
		[XmlAttribute] public float Y;
		[XmlAttribute] public float Z;
		[XmlAttribute] public int R;
	}
}
