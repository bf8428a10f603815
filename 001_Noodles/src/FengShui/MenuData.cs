using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Noodles.FengShui
{
    /// <summary>
    /// One typed value of a menu item, as read from the menu data. Every parameter carries all
    /// four forms; MenuItem.SetValue picks the one it needs by Name.
    /// </summary>
    public class MenuItemParameter
    {
        public string Name;
        public string StringValue;
        public int IntValue;
        public bool BoolValue;
        public long LongValue;
    }

    public class MenuItemData
    {
        public Dictionary<string, MenuItemParameter> Values = new Dictionary<string, MenuItemParameter>();
        public List<MenuItemData> Children = new List<MenuItemData>();

        /// <summary>
        /// The string form of a parameter, or "" when the item has no such parameter.
        /// </summary>
        public string GetValueAsString(string key)
        {
            MenuItemParameter p;
            if (Values.TryGetValue(key, out p))
                return p.StringValue;
            return "";
        }
    }

    /// <summary>
    /// A menu definition: the base size the item placements were laid out for, and the top-level
    /// items in order.
    /// </summary>
    public class MenuData
    {
        public int Width;
        public int Height;
        public List<MenuItemData> Items = new List<MenuItemData>();
    }

    /// <summary>
    /// Reads Menus/&lt;name&gt;.xnb (written by tools/ContentGen/MenuWriter.cs). Payload, little-endian:
    ///   i32 Width, i32 Height, i32 itemCount, itemCount x item
    ///   item: i32 paramCount, paramCount x { str Name, str StringValue, i32 IntValue,
    ///         i64 LongValue, bool BoolValue }, i32 childCount, childCount x item
    /// (str = 7-bit encoded byte length + UTF-8, as BinaryReader.ReadString).
    /// </summary>
    public class MenuDataReader : ContentTypeReader<MenuData>
    {
        protected override MenuData Read(ContentReader input, MenuData existingInstance)
        {
            MenuData result = new MenuData();
            result.Width = input.ReadInt32();
            result.Height = input.ReadInt32();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                result.Items.Add(ReadItem(input));
            }
            return result;
        }

        private static MenuItemData ReadItem(ContentReader input)
        {
            MenuItemData item = new MenuItemData();
            int count = input.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                MenuItemParameter p = new MenuItemParameter();
                p.Name = input.ReadString();
                p.StringValue = input.ReadString();
                p.IntValue = input.ReadInt32();
                p.LongValue = input.ReadInt64();
                p.BoolValue = input.ReadBoolean();
                item.Values[p.Name] = p;
            }
            int children = input.ReadInt32();
            for (int i = 0; i < children; i++)
            {
                item.Children.Add(ReadItem(input));
            }
            return item;
        }
    }
}
