/*
 * Tests that content generated from the game's sources reads back through the real loaders. The
 * menus must hold the items and frames the game code looks up, no two font glyphs may share a
 * bitmap, every text key in the menus and shop data must exist in the strings table, and the table
 * model and challenge levels must have the geometry the game relies on. Each test calls
 * TestHost.GenerateContent first, so none depends on another test having written the files.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Noodles.FengShui;
using Noodles.N3D;
using ShuffleBowling.Game;
using Xunit;

namespace Tests
{
    // The content the generator writes from 002_ShuffleBowling/Content, read back through the
    // engine's and the game's own loaders.
    [Collection("Graphics")]
    public class ContentTests
    {
        [Fact]
        public void MenusLoadWithTheItemsAndFramesTheirCodeUses()
        {
            TestHost.GenerateContent();
            using (TestHost game = new TestHost())
            {
                // Fonts are loaded before any menu; the editor check at the end expects one of its
                // items to have a font.
                game.LoadFonts();
                // PlainMenuSystem creates plain Menu objects, so each file loads without any
                // game-specific menu class.
                MenuSystem menus = new PlainMenuSystem();

                Menu main = menus.Load("mainmenu");
                Assert.Equal(5, main.Items["continue_icon"].pack.GetFramesWide());
                Assert.Equal(5, main.Items["play_game"].children["icon"].pack.GetFramesWide());
                Assert.Equal(MenuItemType.TYPE_BUTTON, main.Items["play_game"].type);
                // Checks for at least two frame rows rather than an exact count, so extra rows in
                // the art still pass.
                Assert.True(main.Items["play_game"].pack.GetFramesHigh() >= 2);
                Assert.NotNull(main.Items["newgame_popup"]);
                Assert.NotNull(main.Items["overwrite_ui"]);

                Menu game2 = menus.Load("game");
                for (int i = 0; i < 10; i++)
                {
                    // i runs 0–9, so frame0 to frame9 must each have a total child; a missing
                    // frame gives null and the chained lookup throws instead of failing the
                    // assert.
                    Assert.NotNull(game2.Items["full_scoreboard"].children["frame" + i].children["total"]);
                }
                Assert.NotNull(game2.Items["frame9"].children["ball_3"]);
                Assert.Equal(3, game2.Items["mini_scoreboard"].children.Count);
                Assert.Equal(4, game2.Items["pucks"].children.Count);
                // children can also be indexed by position: index 3 is the fourth of the four
                // pucks.
                Assert.Equal(2, game2.Items["pucks"].children[3].pack.GetFramesWide());
                Assert.True(game2.Items["velocity"].pack.GetFramesWide() >= 2);
                // Assert.Same checks identity, so slider's parent must be the very slider_ui item
                // the menu holds.
                Assert.Same(game2.Items["slider_ui"], game2.Items["slider"].parent);
                // The top-level score (its "value" child) is found before the HUDs' own scores.
                Assert.NotNull(game2.Items["score"].children["value"]);

                Menu levels = menus.Load("level_select");
                Assert.True(levels.Items["baseitem"].width > 0);
                Assert.Equal(4, levels.Items["baseitem"].children["stars"].pack.GetFramesWide());
                Assert.True(levels.Items["tile"].children.Count >= 1);

                Menu shop = menus.Load("shop");
                Assert.Equal(5, shop.Items["icons"].children.Count);
                Assert.NotNull(shop.Items["items"].children["item"].children["highlight"]);
                Assert.NotNull(shop.Items["confirm_ui"].children["btn_ok"]);

                Menu editor = menus.Load("editor");
                foreach (string name in new[] { "physics", "move_xz", "move_y", "camera" })
                {
                    Assert.True(editor.Items[name].pack.GetFramesHigh() >= 2, name);
                }
                Assert.NotNull(editor.Items["new_object_ui"].children["scrollbox"].children["item"].font);
            }
        }

        [Fact]
        public void FontsDrawEachLetterDigitAndSignAsAGlyphOfItsOwn()
        {
            TestHost.GenerateContent();
            using (TestHost game = new TestHost())
            {
                foreach (string name in new[] { "Segoe WP_12", "font_small_14", "font_medium_18", "font_large_28" })
                {
                    SpriteFont font = game.Content.Load<SpriteFont>("Fonts/" + name);
                    Microsoft.Xna.Framework.Color[] texels = new Microsoft.Xna.Framework.Color[font.Texture.Width * font.Texture.Height];
                    // The whole texture is read once; texels are row-major, so texel (x, y) sits
                    // at y × Width + x.
                    font.Texture.GetData(texels);
                    System.Collections.Generic.Dictionary<string, char> drawn = new System.Collections.Generic.Dictionary<string, char>();
                    foreach (char c in "0123456789$-.:%ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz")
                    {
                        SpriteFont.Glyph glyph = font.GetGlyphs()[c];
                        Microsoft.Xna.Framework.Rectangle r = glyph.BoundsInTexture;
                        // The key joins the glyph's vertical cropping offset, its width, and a '#'
                        // or '.' for each texel by alpha, row by row; e.g. a glyph 2 wide and 1
                        // high at offset 3 with only its left texel opaque gives "3,2:#.". The
                        // width keeps equal masks of different shapes apart, and the offset keeps
                        // equal shapes drawn at different heights apart.
                        string bitmap = glyph.Cropping.Y + "," + r.Width + ":" + string.Concat(Enumerable.Range(0, r.Width * r.Height)
                            .Select(i => texels[(r.Y + i / r.Width) * font.Texture.Width + r.X + i % r.Width].A > 0 ? '#' : '.'));
                        char other;
                        // drawn maps each key to the first character seen with it, so a repeat
                        // names both characters in the failure message.
                        Assert.False(drawn.TryGetValue(bitmap, out other), name + ": '" + c + "' is drawn as '" + other + "'");
                        drawn[bitmap] = c;
                    }
                }
            }
        }

        [Fact]
        public void StringsHoldEveryKeyTheMenusAndTheShopName()
        {
            // GenerateContent returns the source content folder, which is read here for the raw
            // menu and shop XML.
            string source = TestHost.GenerateContent();
            using (TestHost game = new TestHost())
            {
                // The strings come through the engine's localized loader rather than the
                // TestHost's content manager.
                System.Collections.Generic.Dictionary<string, string> text =
                    Noodles.ContentManager.LoadLocalizedAsset<System.Collections.Generic.Dictionary<string, string>>("Text/Strings");

                foreach (string menu in Directory.GetFiles(Path.Combine(source, "Menus"), "*.xml"))
                {
                    // Descendants covers items at any depth, and only items that have a text_key
                    // attribute are checked.
                    foreach (XAttribute key in XElement.Load(menu).Descendants("Item").Attributes("text_key"))
                    {
                        Assert.True(text.ContainsKey(key.Value), Path.GetFileName(menu) + ": " + key.Value);
                    }
                }
                foreach (XAttribute key in XElement.Load(Path.Combine(source, "Assets", "shopdata.xml")).Descendants("ShopItem").Attributes("Key"))
                {
                    Assert.True(text.ContainsKey(key.Value), key.Value);
                }
                // Filled in by ModeMenu with the three star thresholds.
                Assert.Equal(3, text["challenge_description"].Count(c => c == '%'));
            }
        }

        [Fact]
        public void TableModelHasTheRackTheScoringLinesAndTheSurfaceAtSeven()
        {
            TestHost.GenerateContent();
            // The unit scale is set before reading, and the expected sizes below (7, 26, −31.5)
            // are in the units this scale gives.
            N3DPODModelUnits.SetUnits(0.1f);
            N3DModel table = new N3DModel();
            byte[] pod = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "Models", "table.pod"));
            Assert.True(PodReader.ReadScenePODFromStream(table, new Noodles.IO.MemoryStream(pod), false));
            table.CalculateBoundaries();

            // BaseGame takes the surface height and the ends of the lane from these bounds.
            Assert.Equal(7f, table.GetBoundingBox().Max.Y, 3);
            Assert.Equal(26f, table.GetBoundingBox().Max.Z, 3);
            Assert.Equal(-31.5f, table.GetBoundingBox().Min.Z, 3);
            // With row-vector matrices, M41 and M43 are a node's X and Z translation: pin1 stands
            // at Z −24 and pin10 at X 0.9.
            Assert.Equal(-24f, table.GetNodeMatrix("pin1").M43, 3);
            Assert.Equal(0.9f, table.GetNodeMatrix("pin10").M41, 3);
            // Starting from float.MaxValue lets point1 pass; each later point must lie strictly
            // further along −Z than the one before.
            float last = float.MaxValue;
            for (int i = 1; i <= 4; i++)
            {
                float z = table.GetNodeMatrix("point" + i).M43;
                Assert.True(z < last, "point" + i);
                last = z;
            }
        }

        [Fact]
        public void EveryChallengeLevelLoadsWithAScoringZoneInTheFarHalf()
        {
            TestHost.GenerateContent();
            // 3 pages of 12 levels give files named page-level, from 1-0 through 3-11, 36 in all.
            for (int page = 1; page <= 3; page++)
            {
                for (int level = 0; level < 12; level++)
                {
                    string name = page + "-" + level;
                    byte[] png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", name + ".png"));
                    TableConfig config;
                    // The level config is read from the PNG file itself, and the name stored in it
                    // must match the file name.
                    Assert.True(TableConfig.TryLoadConfig(new Noodles.IO.MemoryStream(png), out config), name);
                    Assert.Equal(name, config.Name);
                    // −15 marks the far half for this check; any one prop whose name starts with
                    // zone and lies beyond it passes.
                    Assert.Contains(config.Props, p => p.Name.StartsWith("zone") && p.Z < -15);
                }
            }
        }

        /// <summary>
        /// A bare menu system over an empty dictionary with a 480×800 base, reading menus and
        /// assets relative to the content root.
        /// </summary>
        class PlainMenuSystem : MenuSystem
        {
            public PlainMenuSystem() : base(new Noodles.Collections.Dictionary<string, string>(), 480, 800)
            {
                MenuPath = "Menus/";
                AssetPath = "Assets/";
            }

            public override Menu CreateMenu(string name)
            {
                return new Menu(this);
            }
        }
    }
}
