// MenuWriter: turns a readable menu source (XML) into the bytes of Menus/<name>.xnb, the file
// MenuSystem.Load reads through Noodles.FengShui.MenuDataReader. No dependencies beyond System.
//
// API
//   byte[] xnb = ContentGen.MenuWriter.Write(File.ReadAllText("Menus/mainmenu.xml"));
//   File.WriteAllBytes(Path.Combine(outDir, "Menus/mainmenu.xnb"), xnb);
//
// SOURCE FORMAT
//   <Menu Width="480" Height="800">                      base size the placements are laid out for
//     <Item name="bg" type="IMAGE" image="menu_bg" x="0" y="0" width="480" height="800" stretch="true" />
//     <Item name="play_game" type="BUTTON" image="btn_play" x="240" y="400" alignment="HCENTER|VCENTER"
//           allowFocus="true" nav_select="play" trans_in="FADE" trans_in_duration="300">
//       <Item name="icon" type="PACKED" image="mode_icons" x="8" y="8" initial_frame="2" />
//     </Item>
//     <Item name="fillrect" x="0" y="0" width="480" height="80" color="#80000000" />
//   </Menu>
// - Width/Height default to 480x800 and must not be 0. Items keep their order: the first item (of
//   the menu, or of a parent's children) is drawn on top and wins touches. A nested <Item> is a
//   child; x/y of a child are relative to its parent's drawn corner. Other elements are ignored.
// - Lookup by name (Items["x"]) also finds nested children; a top-level item wins over a child of
//   the same name, then the children of earlier items win over those of later ones.
// - Every attribute of an <Item> is one parameter, named exactly as the engine reads it
//   (case-sensitive, see the list below). Unknown names are stored and ignored by the engine.
// - Values: numbers are decimal ("-20") or hex ("0xFF00FF00", "#AARRGGBB", "#RRGGBB" = opaque);
//   booleans are "true"/"false" (or "1"/"0"); strings are as written. Named values:
//     type          PLACEMENT IMAGE PACKED BUTTON TEXT MARQUEE_TEXT WRAPPED_TEXT (or TYPE_IMAGE ...)
//     trans_in,
//     trans_out     NONE  SLIDE_UP SLIDE_DOWN SLIDE_LEFT SLIDE_RIGHT  EASE_UP EASE_DOWN EASE_LEFT
//                   EASE_RIGHT  BOUNCE_UP BOUNCE_DOWN BOUNCE_LEFT BOUNCE_RIGHT  FADE (or TRANSITION_FADE ...)
//                   The name is the direction of motion: SLIDE_UP comes in from below the screen,
//                   or leaves through the top. Durations/delays: trans_in_duration etc. (ms).
//     alignment     LEFT HCENTER RIGHT TOP VCENTER BOTTOM BASELINE, joined with '|' ("HCENTER|VCENTER").
//                   The point x,y is the item's centre/right/bottom edge accordingly; none = top-left.
//     anchor        TOP LEFT BOTTOM RIGHT joined with '|'. Omit it for plain x/y (they scale by
//                   screen/base size, 1:1 at 480x800). BOTTOM alone: y is the distance up from the
//                   parent's bottom (the menu's bottom for top-level items); RIGHT alone: x is the
//                   distance in from the right; TOP|BOTTOM (LEFT|RIGHT) with a height (width)
//                   stretches with the screen. Children anchored BOTTOM/RIGHT don't count towards
//                   the parent's measured size.
//     control_style MOUSE GAMEPAD ANY (written one below the enum, as the engine expects). Omit it.
// - Every item gets text_key="" and nav_select="" unless it gives them: the engine reads
//   text_key of every text item and the actions of every focusable item.
//
// PARAMETERS THE ENGINE READS (MenuItem.SetValue, MenuSystem.loadMenuItem, Menu.DrawMenuItem)
//   All types:
//     name           lookup name (Items["name"] / children["name"]); "fillrect" draws a solid
//                    width x height rectangle of `color` whatever the type, with no asset
//     type           see above; an item without `image` is a PLACEMENT (draws nothing, holds children)
//     x, y           position in the Width x Height base; width, height: fixed size (0 = measured
//                    from the image/text/children). Touch area = this box (width>0 with height 0
//                    on an item with no content: a circle of radius width/2).
//     alignment, anchor, rotation (degrees), color (ARGB; #FFFF00FF = the phone accent colour)
//     visible        (default true; popups shown later by code: "false"), enabled (default true)
//     allowFocus     "true" for anything that reacts to a tap; the tap runs nav_select
//     nav_select     actions run on tap, comma-separated. The engine handles: "back", "back <menu>",
//                    "set <menu>", "show <item>", "hide <item>", "hideall <item>", "toggle <item>",
//                    "select <item>", "activate", "scroll_x <n>", "scroll_y <n>"; any other word
//                    goes to the menu's own HandleAction (e.g. "play", "new_game", "left")
//     nav_up, nav_right, nav_down, nav_left, nav_A, nav_B, nav_X, nav_Y (gamepad; unused here)
//     trans_in, trans_in_delay, trans_in_duration, trans_out, trans_out_delay, trans_out_duration
//                    (milliseconds; delays add up from parent to child), bounce (percent, default 20)
//     mask           clip children to this item's box; scrolling: drag scrolls the children
//     draw_tiled     repeat the content over width x height; protected (stored only)
//   IMAGE          image = Content/Assets/<image>.xnb (Texture2D); stretch="true" draws it at
//                  width x height, otherwise at its own size
//   PACKED         image = Content/Assets/<image>.pck; initial_frame, initial_animation (row),
//                  animating ("true" plays the frames of the row), frame_speed (ms per frame,
//                  not 0), delay (ms before the first frame), loop_delay (ms between loops),
//                  rotation_speed (degrees per second), stretch (scale the frame to width x height)
//   BUTTON         as PACKED; shows row 1 while pressed, so the .pck needs at least 2 rows
//   TEXT           image = font name (FontManager.CreateFontObject); text_key = key in Text/Strings
//                  ("" when code sets the text); color. Size comes from the text.
//   MARQUEE_TEXT   as TEXT; with animating="true" and frame_speed it scrolls left, one pixel a frame
//   WRAPPED_TEXT   as TEXT; wraps to the parent's width (or its own width when top-level) minus x
//   "text" (an int string id) is read but not shown: use text_key.
//
// SPLASH: SplashMenu moves on when `mgs_logo`, then `babalogo`, then `loading_ui` is idle (its
// transition has ended). babalogo and loading_ui start with visible="false" and are shown by code
// after 3000/3500 ms; give all three a trans_in (e.g. FADE) with a trans_in_duration so each stays
// on screen for a while, and trans_out="FADE" so they fade away.
//
// XNB written (little-endian; str = 7-bit length + UTF-8):
//   "XNB" 'w' 5 0, i32 fileSize, 7bit 1, str "Noodles.FengShui.MenuDataReader, Noodles", i32 0,
//   7bit 0 (shared), 7bit 1 (reader index), i32 Width, i32 Height, i32 itemCount, items;
//   item = i32 paramCount, { str name, str stringValue, i32 int, i64 long, bool } x paramCount,
//          i32 childCount, items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace ContentGen
{
    public static class MenuWriter
    {
        public const string ReaderName = "Noodles.FengShui.MenuDataReader, Noodles";

        // The numbers of Noodles.FengShui.MenuItemType / TransitionStyle, Noodles.Alignment and
        // Menu.ANCHOR_* (001_Noodles/src/FengShui/MenuEnums.cs, Menu.cs, src/Alignment.cs).
        static readonly string[] Types = { "PLACEMENT", "IMAGE", "PACKED", "BUTTON", "TEXT", "MARQUEE_TEXT", "WRAPPED_TEXT" };
        static readonly string[] Transitions = { "NONE", "SLIDE_UP", "SLIDE_DOWN", "SLIDE_LEFT", "SLIDE_RIGHT",
            "EASE_UP", "EASE_DOWN", "EASE_LEFT", "EASE_RIGHT", "BOUNCE_UP", "BOUNCE_DOWN", "BOUNCE_LEFT", "BOUNCE_RIGHT", "FADE" };
        static readonly Dictionary<string, int> Alignments = new Dictionary<string, int> {
            { "HCENTER", 1 }, { "VCENTER", 2 }, { "LEFT", 4 }, { "RIGHT", 8 }, { "TOP", 16 }, { "BOTTOM", 32 }, { "BASELINE", 64 } };
        static readonly Dictionary<string, int> Anchors = new Dictionary<string, int> {
            { "TOP", 1 }, { "LEFT", 2 }, { "BOTTOM", 4 }, { "RIGHT", 8 } };
        static readonly Dictionary<string, int> ControlStyles = new Dictionary<string, int> {
            { "MOUSE", 1 }, { "GAMEPAD", 2 }, { "ANY", 3 } };

        public static byte[] Write(string xmlText)
        {
            XElement root = XElement.Parse(xmlText);
            MemoryStream payload = new MemoryStream();
            BinaryWriter w = new BinaryWriter(payload, new UTF8Encoding(false));
            w.Write(IntAttr(root, "Width", 480));
            w.Write(IntAttr(root, "Height", 800));
            WriteItems(w, root);
            w.Flush();

            MemoryStream file = new MemoryStream();
            BinaryWriter f = new BinaryWriter(file, new UTF8Encoding(false));
            f.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'w', 5, 0 });
            f.Write(0);                 // file size, patched below
            f.Write7BitEncodedInt(1);
            f.Write(ReaderName);
            f.Write(0);
            f.Write7BitEncodedInt(0);
            f.Write7BitEncodedInt(1);
            f.Write(payload.ToArray());
            f.Flush();
            byte[] bytes = file.ToArray();
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 6);
            return bytes;
        }

        static int IntAttr(XElement e, string name, int def)
        {
            XAttribute a = e.Attribute(name);
            return a == null ? def : int.Parse(a.Value, CultureInfo.InvariantCulture);
        }

        static void WriteItems(BinaryWriter w, XElement parent)
        {
            List<XElement> items = new List<XElement>(parent.Elements("Item"));
            w.Write(items.Count);
            foreach (XElement item in items)
            {
                List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
                foreach (XAttribute a in item.Attributes())
                    values.Add(new KeyValuePair<string, string>(a.Name.LocalName, a.Value));
                if (item.Attribute("text_key") == null)
                    values.Add(new KeyValuePair<string, string>("text_key", ""));
                if (item.Attribute("nav_select") == null)
                    values.Add(new KeyValuePair<string, string>("nav_select", ""));

                w.Write(values.Count);
                foreach (KeyValuePair<string, string> v in values)
                {
                    long number = Number(v.Key, v.Value);
                    w.Write(v.Key);
                    w.Write(v.Value);
                    w.Write(unchecked((int)number));
                    w.Write(number);
                    w.Write(number != 0);
                }
                WriteItems(w, item);
            }
        }

        // The numeric form of a value: a named value of the parameters above, a boolean (1/0), a
        // decimal or hex number; 0 for any other text.
        static long Number(string name, string text)
        {
            string t = text.Trim();
            switch (name)
            {
                case "type":
                    return Index(Types, t, "TYPE_", name);
                case "trans_in":
                case "trans_out":
                    return Index(Transitions, t, "TRANSITION_", name);
                case "alignment":
                    return Flags(Alignments, t, "ALIGN_", name);
                case "anchor":
                    return Flags(Anchors, t, "ANCHOR_", name);
                case "control_style":
                    return Flags(ControlStyles, t, "", name) - 1;
            }
            if (t.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1;
            if (t.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0;
            if (t.StartsWith("#"))
            {
                long argb = long.Parse(t.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return t.Length == 7 ? argb | 0xFF000000L : argb;
            }
            if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.Parse(t.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            long n;
            return long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
        }

        static long Index(string[] names, string t, string prefix, string param)
        {
            long n;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return n;
            string key = Strip(t, prefix);
            int i = Array.IndexOf(names, key);
            if (i < 0)
                throw new FormatException(string.Format("menu: {0}=\"{1}\" is not one of {2}", param, t, string.Join(" ", names)));
            return i;
        }

        static long Flags(Dictionary<string, int> names, string t, string prefix, string param)
        {
            long n;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return n;
            long value = 0;
            foreach (string part in t.Split(new char[] { '|', ',', '+', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int bit;
                if (!names.TryGetValue(Strip(part, prefix), out bit))
                    throw new FormatException(string.Format("menu: {0}=\"{1}\": {2} is not one of {3}", param, t, part, string.Join(" ", names.Keys)));
                value |= (long)bit;
            }
            return value;
        }

        static string Strip(string t, string prefix)
        {
            string u = t.Trim().ToUpperInvariant();
            return prefix.Length > 0 && u.StartsWith(prefix) ? u.Substring(prefix.Length) : u;
        }
    }
}
