/*
 * Stores a table layout as XML inside a PNG. Saving serializes the config, encodes a texture as
 * PNG and adds the XML as a custom TableChunk. Loading reads the whole stream, registers that
 * chunk type with the PNG reader, finds the chunk and deserializes it back into a config. Each
 * prop is a PropConfig whose fields are attributes.
 */
using System;
using Noodles;
using System.Collections.Generic;
using System.Xml.Serialization;
using Noodles.IO;
using Noodles.Rendering;

using Microsoft.Xna.Framework.Graphics;

namespace ShuffleBowling.Game
{
	[XmlRoot]
	public class TableConfig
	{
		[XmlAttribute]
		public String Name;
		
		public List<PropConfig> Props;
		
		/// <summary>
		/// The defaults give a named config with an empty, non-null prop list.
		/// </summary>
		public TableConfig()
		{
			Name = "awesome";
			
			Props = new List<PropConfig>();
		}
	
		/// <summary>
		/// Returns false with a null config when the file is absent; otherwise it opens the file,
		/// parses it through the stream overload and disposes the file stream.
		/// </summary>
		public static bool TryLoadConfig(String filename, out TableConfig config)
		{
			if (PersistentStorage.FileExists(filename))
			{
				FileStream fileStream = PersistentStorage.GetFileStream(filename, FileMode.Open);
				bool loaded = TryLoadConfig(fileStream, out config);
				fileStream.Dispose();
				return loaded;
			}
			
			config = null;
			
			return false;
		}
		
		/// <summary>
		/// The config is null and the result is false whenever the PNG has no TableChunk.
		/// </summary>
		public static bool TryLoadConfig(Stream stream, out TableConfig config)
		{
			config = null;
			
			// we need to read the whole stream into memory first
			byte[] buffer = new byte[stream.Length()];
			stream.Read(buffer, 0, buffer.Length);
			
			MemoryStream memoryStream = new MemoryStream(buffer);
			
			// register the table chunk type so the PNG loader recognises it
			PNG.Chunk.AddToDictionary(TableChunk.ChunkType, typeof(TableChunk));
			
			PNG png = new PNG(memoryStream.BaseStream());
			
			// attempt to pull out Xml chunk
			TableChunk xmlChunk = png.GetChunk<TableChunk>();
			
			if (xmlChunk != null)
			{
				MemoryStream chunkStream = new MemoryStream(xmlChunk.Data);
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(TableConfig));
				config = xmlSerializer.Deserialize(chunkStream.BaseStream()) as TableConfig;
				chunkStream.Dispose();
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Takes ownership of the output stream, which is disposed at the end along with the two
		/// internal memory streams. The image supplies the PNG's pixels and size; the config
		/// travels only in the added chunk.
		/// </summary>
		public static void SaveConfig(Stream stream, TableConfig config, Microsoft.Xna.Framework.Graphics.Texture2D image)
		{
			// memory stream for Xml data
			MemoryStream xmlStream = new MemoryStream();
			
			// serialize into Xml
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TableConfig));
			xmlSerializer.Serialize(xmlStream.BaseStream(), config);
			
            // save Texture2D to MemoryStream
            MemoryStream imageStream = new MemoryStream();
			image.SaveAsPng(imageStream.BaseStream(), image.Width, image.Height);
			// Rewinds after SaveAsPng, since writing leaves the position at the end, so PNG reads
			// the encoded image from its first byte.
			imageStream.Seek(0, SeekOrigin.Begin);

			// load PNG from memory stream and add xml chunk
			PNG png = new PNG(imageStream.BaseStream());
			
			// create chunk
			TableChunk chunk = new TableChunk(png, xmlStream.ToArray());
			
			// add chunk to stream
			png.AddChunk(chunk);
			
			// save png to output stream
			png.Save(stream.BaseStream());
		
			xmlStream.Dispose();
			imageStream.Dispose();
			stream.Dispose();
		}

		public class TableChunk : PNG.Chunk
		{
			/// <summary>
			/// The same chunk type id is used when writing the chunk and when registering the type
			/// for reading.
			/// </summary>
			public const int ChunkType = 0x644c6d78;
			
			public TableChunk(PNG png, byte[] data) : base(png, TableChunk.ChunkType, data)
			{
			}
		}
		
		private const Int32 IEND = 0x49454e44;
		private const Int32 cpCk = 0x6370436b;		

		private static bool FindChunk(Stream stream, int[] pngSig, int chunkType)
		{
			BinaryReader reader = new BinaryReader(stream);

		    bool found = false;
		    bool eof = false;
		    Int32[] data = new Int32[8];

		    for(int i = 0; i < 8; i++)
		    {
		        data[i] = reader.Read();
		    }

			if (compare(data, pngSig, 8) == 0)
		    {
				while (!found && !eof)
				{
					int dataSize = reader.ReadInt32();

					if (dataSize == -1) eof = true;

					int chunk = reader.ReadInt32();

					if (chunk == -1) eof |= true;

					if (chunk == IEND)
					{
						eof = true;
					}
					else if (chunk == chunkType)
					{
						found = true;
					}

					if (!found && !eof)
					{
				        // skip this chunk since it's not the one
						stream.Seek(dataSize + 4, SeekOrigin.Current);
					}
				}
			}

			return found;
		}
		
		private static int compare(int[] a, int[] b, int n)
		{
		    for (int i = 0; i < n; i++)
		    {
		        if (i >= a.Length || i >= b.Length) break;

		        if (a[i] < b[i]) return -1;
		        if (a[i] > b[i]) return 1;
		    }

		    return 0;
		}
	}
	
	/// <summary>
	/// One prop placement in a table; every field is written as an XML attribute of its element.
	/// </summary>
	public class PropConfig
	{
		[XmlAttribute]
		public String Name;

		[XmlAttribute]
		public float X;

		[XmlAttribute]
		public float Y;

		[XmlAttribute]
		public float Z;

		[XmlAttribute]
		public int R;
	}
}
