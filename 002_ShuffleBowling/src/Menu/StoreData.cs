/*
 * A store catalog is read from XML into categories, each holding keyed items with integer values.
 * Load deserializes a whole StoreData from a stream. FindCategory maps a ShopCategory value to its
 * lowercase key, for example Miscellaneous to "misc", and returns the first category with that
 * key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ShuffleBowling.Menu
{
    public class StoreData
    {
        /// <summary>
        /// Serializes the list inside a wrapping "Categories" element.
        /// </summary>
        [XmlArray("Categories")]
        public List<ShopCategoryItem> Categories;

        public static StoreData Load(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(StoreData));
            return (StoreData) serializer.Deserialize(stream);
        }

        public ShopCategoryItem FindCategory(ShopCategory category)
        {
            string s = "";
            switch (category)
            {
                case ShopCategory.Frames:
                    s = "frames";
                    break;
                case ShopCategory.Pins:
                    s = "pins";
                    break;
                case ShopCategory.Pucks:
                    s = "pucks";
                    break;
                case ShopCategory.Tables:
                    s = "tables";
                    break;
                case ShopCategory.Miscellaneous:
                    s = "misc";
                    break;
            }
            // The scan is linear, and the first category with a matching key wins if keys repeat;
            // null is returned when none match.
            for (int k = 0; k < Categories.Count; ++k)
            {
                if (Categories[k].Key.Equals(s))
                    return Categories[k];
            }
            return null;
        }
    }
    
    public class ShopCategoryItem
    {
        [XmlElement("Key")]
        public string Key;
    
        [XmlArray("Items")]
        public List<ShopItem> Items;
    }

    public class ShopItem
    {
        /// <summary>
        /// Item Key and Value are XML attributes, while a category's Key is a child element.
        /// </summary>
        [XmlAttribute("Key")]
        public string Key;

        [XmlAttribute("Value")]
        public int Value;
    }
}
