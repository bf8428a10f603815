using System.Collections.Generic;

using Noodles.Collections;
using Noodles.IO;

namespace Noodles
{
    public class ApplicationString
    {
        public Noodles.Collections.Dictionary<string, string> StringDictionary;

        /// <summary>
        /// The file holds an Int32 count and that many strings, then an Int32 count and that many
        /// keys. Key i maps to string i, so there must be no more keys than strings. Always returns
        /// true. The file is closed afterwards, also when a read throws.
        /// </summary>
        public bool Initialize(string stringFilename)
        {
            int i, count;
            Stream s = FileStream.OpenResource(stringFilename + ".fsf");
            StringDictionary = new Noodles.Collections.Dictionary<string, string>();
            Noodles.Collections.List<string> strings = new Noodles.Collections.List<string>();

            BinaryReader reader = new BinaryReader(s);
            try
            {
                count = reader.ReadInt32();
                for (i = 0; i < count; i++)
                {
                    strings.Add(reader.ReadString());
                }

                count = reader.ReadInt32();
                for (i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    StringDictionary.Add(key, strings[i]);
                }
            }
            finally
            {
                s.Dispose();
            }

            return true;
        }

        public string GetString(string key)
        {
            if (StringDictionary.ContainsKey(key))
            {
                return StringDictionary[key];
            }

            // A missing key gives an empty string instead of throwing.
            return "";
        }
    }
}
