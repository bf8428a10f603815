/*
 * Tests the engine's 2D side: table configuration stored inside a PNG, touch input fed through the
 * platform touch panel, font measurement and word wrapping, and clipped drawing. Tests needing a
 * graphics device open a TestHost and dispose it at the end, and the Graphics collection keeps
 * them from running at the same time as others in that collection. Fonts and a font list are
 * generated into the content folder before FontManager loads them. The touch test injects panel
 * events through a private method.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TouchPanel = Microsoft.Xna.Framework.Input.Touch.TouchPanel;
using TouchPanelState = Microsoft.Xna.Framework.Input.Touch.TouchPanelState;
using TouchLocationState = Microsoft.Xna.Framework.Input.Touch.TouchLocationState;
using Noodles.Font;
using Noodles.Input;
using Noodles.Rendering;
using ShuffleBowling.Game;
using Xunit;

namespace Tests
{
    [Collection("Graphics")]
    public class RenderingInputTests
    {
        // A 2x2 PNG written by an independent encoder (zlib's CRC-32).
        static readonly byte[] SmallPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEklEQVR4nGP4z8DwH4QZoPR/AEPOB/n6gUr9AAAAAElFTkSuQmCC");

        [Fact]
        public void TableConfigStoredInAPngChunkLoadsBack()
        {
            // A table with one prop, serialized to XML with XmlSerializer, is what the chunk
            // carries.
            TableConfig saved = new TableConfig() { Name = "ramp" };
            saved.Props.Add(new PropConfig() { Name = "bumper", X = 1.5f });
            System.IO.MemoryStream xml = new System.IO.MemoryStream();
            new XmlSerializer(typeof(TableConfig)).Serialize(xml, saved);

            // As SaveConfig does, after the image is encoded.
            PNG png = new PNG(new System.IO.MemoryStream(SmallPng));
            // The chunk is added after the image is parsed, and Save has to place it ahead of
            // IEND.
            png.AddChunk(new TableConfig.TableChunk(png, xml.ToArray()));
            System.IO.MemoryStream output = new System.IO.MemoryStream();
            png.Save(output);
            byte[] bytes = output.ToArray();

            // The image's own chunks come out byte for byte (so with the same CRCs), the table chunk
            // goes in before IEND, and IEND stays last.
            Assert.Equal(SmallPng[..^12], bytes[..(SmallPng.Length - 12)]);
            // IEND is 4 length bytes, 4 type bytes, no data and a 4-byte CRC; the new chunk starts
            // where IEND was, at Length-12, so its type follows its length at Length-8 to
            // Length-4.
            Assert.Equal(SmallPng[^12..], bytes[^12..]);
            Assert.Equal(new byte[] { (byte)'d', (byte)'L', (byte)'m', (byte)'x' }, bytes[(SmallPng.Length - 8)..(SmallPng.Length - 4)]);

            TableConfig loaded;
            // TryLoadConfig finds the table chunk and deserializes its XML back into the same name
            // and prop.
            Assert.True(TableConfig.TryLoadConfig(new Noodles.IO.MemoryStream(bytes), out loaded));
            Assert.Equal("ramp", loaded.Name);
            Assert.Equal("bumper", loaded.Props[0].Name);
            Assert.Equal(1.5f, loaded.Props[0].X);

            // A plain image holds no table.
            Assert.False(TableConfig.TryLoadConfig(new Noodles.IO.MemoryStream(SmallPng), out loaded));
            // On failure the out value is null, not an empty table.
            Assert.Null(loaded);
        }

        /// <summary>
        /// UnsafeAccessor binds to the private AddEvent method of TouchPanelState; as an instance
        /// method, the panel comes first as its target.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "AddEvent")]
        static extern void AddEvent(TouchPanelState panel, int id, TouchLocationState state, Vector2 position, bool isMouse);

        [Fact]
        public void TouchIsSeenAsBegunThenMovedThenReleased()
        {
            using (TestHost game = new TestHost())
            {
                // The InputManager is tied to a game; its touch device reads the panel of the
                // TestHost window, which AddEvent feeds.
                InputManager.Initialize(new Noodles.Game.NoodlesGame("RenderingInputTests"));
                TouchPanelState panel = TouchPanel.GetState(game.Window);
                TouchDevice touch = InputManager.GetTouchInput();
                Noodles.Game.GameTime time = new Noodles.Game.GameTime();

                // Each event is queued on the panel and seen by the next InputManager.Update; id 7
                // links press, move and release as one point.
                AddEvent(panel, 7, TouchLocationState.Pressed, new Vector2(100, 200), false);
                InputManager.Update(time);
                TouchCollection touches = touch.GetState();
                Assert.Equal(1, touches.Count());
                Assert.Equal(TouchState.Pressed, touches.Get(0).State);

                AddEvent(panel, 7, TouchLocationState.Moved, new Vector2(130, 190), false);
                InputManager.Update(time);
                TouchLocation moved = touch.GetState().Get(0);
                Assert.Equal(TouchState.Moved, moved.State);
                // Moved keeps the previous position and state: from (100,200) to (130,190) is +30
                // in x and -10 in y.
                Assert.Equal(30, moved.X - moved.PreviousX);
                Assert.Equal(-10, moved.Y - moved.PreviousY);
                Assert.Equal(TouchState.Pressed, moved.PreviousState);

                AddEvent(panel, 7, TouchLocationState.Released, new Vector2(130, 190), false);
                InputManager.Update(time);
                Assert.Equal(TouchState.Released, touch.GetState().Get(0).State);

                // A point the panel no longer reports is dropped.
                InputManager.Update(time);
                // An Update with no new event drops the released point, leaving a count of 0.
                Assert.Equal(0, touch.GetState().Count());
            }
        }

        [Fact]
        public void TextWrapsAtSpacesAndMeasuresItsWidestLine()
        {
            using (TestHost game = new TestHost())
            {
                // Content paths are relative to the content folder under the base directory, where
                // the generated files are written.
                string dir = Path.Combine(AppContext.BaseDirectory, "Content", "Fonts");
                Directory.CreateDirectory(dir);
                // A sprite font at size 12, then the plain PNG written under a .pck name as a
                // bitmap font.
                File.WriteAllBytes(Path.Combine(dir, "wraptest_12.xnb"), ContentGen.FontWriter.SpriteFont(12));
                // A bitmap font whose image has no charset chunk.
                File.WriteAllBytes(Path.Combine(dir, "wraptest_plain.pck"), SmallPng);
                // The font list names both fonts; FontManager is loaded from it through its XNB
                // reader, then initialized with the game services and the content root.
                File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "Content", "wraptestfonts.xnb"), ContentGen.Xnb.FontList(new System.Collections.Generic.List<string> { "Fonts/wraptest_12", "Fonts/wraptest_plain.pck" }));
                FontManager.instance = game.Content.Load<FontManager>("wraptestfonts");
                FontManager.Initialize(game.Services, game.Content.RootDirectory);
                // Name plus size resolves to the list entry Fonts/wraptest_12.
                FontObject font = FontManager.CreateFontObject("wraptest", 12);

                string text = "aaa bbb ccc";
                // Room for "aaa bbb " but not for "aaa bbb c": the line ends after the last space.
                float width = font.GetStringWidth(text, 0, 8) + 1;
                // The width is that of the first 8 characters, "aaa bbb ", plus 1: line one has
                // offset 0 and length 8 with its trailing space, and line two has offset 8 and
                // length 3.
                WordWrappingLine[] lines = WordWrapping.GenerateWordWrappedArray(font, text, 0, text.Length, width);
                Assert.Equal(2, lines.Length);
                Assert.Equal("aaa bbb ", text.Substring(lines[0].Offset, lines[0].Length));
                Assert.Equal("ccc", text.Substring(lines[1].Offset, lines[1].Length));

                // The size is the widest line "abcd" by three line heights, one per
                // newline-separated line.
                Noodles.Vector2 size = WordWrapping.CalculateStringSize(font, "abcd\nab\nabc");
                Assert.Equal(font.GetStringWidth("abcd", 0, 4), size.X);
                Assert.Equal(3 * font.GetHeight(), size.Y);

                // Narrower than one letter: each letter takes a line of its own, and wrapping ends.
                System.Threading.Tasks.Task<float> narrow = System.Threading.Tasks.Task.Run(() => WordWrapping.CalculateNumberOfLines(font, "ab", 0, 2, 1f));
                // The call runs on a task with a 10-second wait, so a wrap that never ends fails
                // the test instead of hanging it.
                Assert.True(narrow.Wait(10000), "wrapping narrower than a letter never ends");
                // CalculateNumberOfLines returns a height, lines times font height: two letters
                // give two lines.
                Assert.Equal(2 * font.GetHeight(), narrow.Result);

                // With no charset, the bitmap font has no letters: they measure nothing.
                FontObject plain = FontManager.CreateFontObject("wraptest_plain");
                Assert.Equal(0f, plain.GetStringWidth("ab", 0, 2));
            }
        }

        [Fact]
        public void DrawingInsideAClipIsPlacedFromTheClipCornerAndCutToIt()
        {
            using (TestHost game = new TestHost())
            {
                GraphicsDevice device = game.GraphicsDevice;
                // Drawn into a render target, read back whatever the window does.
                RenderTarget2D target = new RenderTarget2D(device, 480, 800);
                device.SetRenderTarget(target);
                device.Clear(Microsoft.Xna.Framework.Color.Black);
                Graphics graphics = Graphics.Create(480, 800);

                graphics.Begin();
                // The clip covers x and y from 100 to 149; the 200x200 fill is placed from the
                // clip corner and cut to it, so only that 50x50 square turns red.
                graphics.SetClip(new Noodles.Rectangle(100, 100, 50, 50));
                graphics.FillRect(0, 0, 200, 200, Noodles.Color.Red);
                graphics.End();
                // The target is unbound before its pixels are read back.
                device.SetRenderTarget(null);

                Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[480 * 800];
                target.GetData(pixels);
                // Checks the clip's first and last pixel, then one pixel just above, just below
                // and just right of it.
                Assert.Equal(Microsoft.Xna.Framework.Color.Red, pixels[100 * 480 + 100]);
                Assert.Equal(Microsoft.Xna.Framework.Color.Red, pixels[149 * 480 + 149]);
                Assert.Equal(Microsoft.Xna.Framework.Color.Black, pixels[99 * 480 + 120]);
                Assert.Equal(Microsoft.Xna.Framework.Color.Black, pixels[150 * 480 + 120]);
                Assert.Equal(Microsoft.Xna.Framework.Color.Black, pixels[120 * 480 + 150]);
            }
        }
    }
}
