using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Noodles.FengShui;
using Noodles.IO;
using Noodles.N3D;
using ShuffleBowling;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using ShuffleBowling.Menu;
using Xunit;

namespace Tests
{
    // Job 8, the level editor, through the program as its start runs it: from the main menu to the
    // editor's file list, a new table built, tested, named, saved, opened again and e-mailed.
    [Collection("Graphics")]
    public class JobEditorTests : IClassFixture<GameDriver>
    {
        readonly GameDriver m_game;

        public JobEditorTests(GameDriver game)
        {
            m_game = game;
        }

        EditorGame Editor
        {
            get { return (EditorGame)BowlingShell.GetGame(); }
        }

        // The item is shown and has come to rest.
        void WaitShown(string name)
        {
            m_game.WaitFor(() => m_game.Item(name).IsShown() && m_game.Item(name).state == MenuItemState.Normal, 100, name + " shown");
        }

        // Taps an entry of a scrolling list by its place on the screen: the list's corner plus the
        // entry's offset and the list's scroll.
        void TapEntry(MenuItem list, int listX, int listY, MenuItem entry)
        {
            m_game.Tap(listX + entry.x + 8, listY + entry.y + (int)list.scroll_y + entry.getHeight() / 2);
        }

        // The keyboard prompt (Guide.BeginShowKeyboardInput) takes the desktop window's text input;
        // the letters and Enter are raised there as the window raises them.
        void Type(string text)
        {
            GameWindow window = m_game.Game.Window;
            MethodInfo raise = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (char c in text)
            {
                Invoke(raise, window, new TextInputEventArgs(c, Keys.None));
            }
            Invoke(raise, window, new TextInputEventArgs('\r', Keys.Enter));
            m_game.Frames(2);
        }

        static void Invoke(MethodInfo raise, GameWindow window, TextInputEventArgs e)
        {
            raise.Invoke(window, raise.GetParameters().Length == 1 ? new object[] { e } : new object[] { window, e });
        }

        [Fact]
        public void BuildTestNameSaveAndOpenATable()
        {
            m_game.WaitForMenu("mainmenu", 1500);
            PersistentSettings.SetBool("saved_game", false);
            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");
            m_game.Tap("editor");
            m_game.Frames(2);
            m_game.Tap("btn_start");
            m_game.WaitForMenu("filelist");

            // A fresh player has no tables: the list holds only "New table".
            MenuItem files = m_game.Item("scrollbox");
            Assert.Equal(1, files.children.Count);
            m_game.Tap("row");
            m_game.WaitForMenu("editor", 900);
            Assert.Null(EditorMenu.FileName);
            Assert.True(Editor.IsEditing);
            Assert.Empty(Editor.Props);

            // Add lists every prop; picking one puts it on the table, selected, with its tools.
            m_game.Tap("btn_add");
            WaitShown("new_object_ui");
            MenuItem palette = m_game.Item("new_object_ui").children["scrollbox"];
            MenuItem bumper = palette.children.First(i => i.nav_select == "create_bumper_LG");
            Assert.Equal(BaseGame.PropNames.Length, palette.children.Count(i => i.nav_select != null && i.nav_select.StartsWith("create_")));
            TapEntry(palette, 80, 176, bumper);
            m_game.Frames(10);
            Assert.Single(Editor.Props);
            Prop prop = Editor.Props[0];
            Assert.Equal("bumper_LG", prop.Name);
            Assert.Same(prop, Editor.SelectedProp);
            Assert.False(prop.IsInSpace());
            WaitShown("object_ui");

            // Move: a drag up the table takes the prop further along it.
            Noodles.Vector3 start = prop.Position;
            Noodles.Vector3 from, to;
            m_game.Tap("move_xz");
            Assert.True(Editor.ProjectScreenToTable(240, 450, out from));
            Assert.True(Editor.ProjectScreenToTable(200, 350, out to));
            m_game.Flick(240, 450, 200, 350, 10);
            Assert.Equal(start.Z + to.Z - from.Z, prop.Position.Z, 2);
            Assert.Equal(start.X + to.X - from.X, prop.Position.X, 2);
            Assert.True(prop.Position.Z < start.Z - 0.5f);

            // Turn by 90 degrees; physics on and off again.
            m_game.Tap("rotate");
            Assert.Equal(90, prop.Rotation);
            m_game.Tap("physics");
            Assert.True(prop.IsInSpace());
            Assert.Equal(1, m_game.Item("physics").animation);
            m_game.Tap("physics");
            Assert.False(prop.IsInSpace());

            // Delete takes it off the table and the selection goes.
            m_game.Tap("delete_object");
            m_game.Frames(2);
            Assert.Empty(Editor.Props);
            Assert.Null(Editor.SelectedProp);

            // A stopper for the table to keep, then a test run of it: the game plays it, and Back
            // returns to the editor.
            m_game.Tap("btn_add");
            WaitShown("new_object_ui");
            TapEntry(palette, 80, 176, palette.children.First(i => i.nav_select == "create_Stopper_LG"));
            m_game.Frames(10);
            Noodles.Vector3 placed = Editor.Props.Single().Position;
            m_game.Tap("btn_test");
            m_game.WaitForMenu("game", 300);
            Assert.False(Editor.IsEditing);
            var powers = new System.Collections.Generic.List<float>();
            Editor.PuckFlicked += powers.Add;
            m_game.Frames(10);
            m_game.Flick(240, 705, 240, 520, 2);
            Assert.True(powers.Count == 1 && powers[0] > 0);
            m_game.Back();
            m_game.WaitForMenu("editor");
            Assert.True(Editor.IsEditing);

            // Name it at the keyboard prompt, save, and leave for the file list, which now lists it.
            m_game.Back();
            WaitShown("menu_ui");
            m_game.Tap("btn_name");
            Type("lane one");
            Assert.Equal("lane one", EditorMenu.FileName);
            Assert.Equal("lane one", m_game.Item("filename").text);
            m_game.Tap("btn_save");
            string saved = Path.Combine(m_game.Storage, "Editor", "lane one.xml");
            Assert.True(File.Exists(saved));
            TableConfig config;
            using (var s = File.OpenRead(saved))
            {
                config = (TableConfig)new XmlSerializer(typeof(TableConfig)).Deserialize(s);
            }
            Assert.Equal("Stopper_LG", config.Props.Single().Name);
            Assert.Equal(placed.Z, config.Props[0].Z, 3);

            m_game.Back();
            WaitShown("menu_ui");
            m_game.Tap("btn_quit");
            m_game.WaitForMenu("filelist");
            Assert.Null(BowlingShell.GetGame());
            files = m_game.Item("scrollbox");
            Assert.Equal(2, files.children.Count);
            MenuItem row = files.children[1];
            Assert.Equal("lane one", row.children["text"].text);

            // Open it again: the stopper is back where it was saved.
            TapEntry(files, 40, 140, row);
            m_game.WaitForMenu("editor", 900);
            Assert.Equal("lane one", EditorMenu.FileName);
            Assert.Equal("lane one", m_game.Item("filename").text);
            Prop loaded = Editor.Props.Single();
            Assert.Equal("Stopper_LG", loaded.Name);
            Assert.Equal(placed.Z, loaded.Position.Z, 3);
            Assert.Null(Editor.SelectedProp);

            // A short tap on it selects it again.
            Noodles.Vector2 onScreen = Renderer.Convert3DPointTo2D(Noodles.Vector3.Add(loaded.Position, new Noodles.Vector3(0, 0.25f, 0)));
            m_game.Tap((int)onScreen.X, (int)onScreen.Y);
            Assert.Same(loaded, Editor.SelectedProp);
            WaitShown("object_ui");

            // Moved and saved again under the same name: the file takes the new place.
            m_game.Tap("move_xz");
            m_game.Flick(240, 450, 240, 400, 10);
            Noodles.Vector3 moved = loaded.Position;
            Assert.True(Math.Abs(moved.Z - placed.Z) > 0.1f);
            m_game.Back();
            WaitShown("menu_ui");
            m_game.Tap("btn_save");
            using (var s = File.OpenRead(saved))
            {
                config = (TableConfig)new XmlSerializer(typeof(TableConfig)).Deserialize(s);
            }
            Assert.Equal(moved.Z, config.Props.Single().Z, 3);

            // E-mail: the compose task gets the table as XML.
            m_game.Back();
            WaitShown("menu_ui");
            m_game.Tap("btn_export");
            m_game.Frames(10);
            Assert.Equal("editor", m_game.MenuName);
            Assert.False(m_game.Item("menu_ui").IsShown());
            var email = (Microsoft.Phone.Tasks.EmailComposeTask)typeof(EditorMenu)
                .GetField("emailTask", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_game.CurrentMenu);
            Assert.Equal("ShuffleEditor: lane one", email.Subject);
            TableConfig mailed = (TableConfig)new XmlSerializer(typeof(TableConfig)).Deserialize(new StringReader(email.Body));
            Assert.Equal("Stopper_LG", mailed.Props.Single().Name);
            Assert.Equal(moved.Z, mailed.Props[0].Z, 3);

            // A name the storage cannot take: the tooltip says the table was not saved.
            m_game.Back();
            WaitShown("menu_ui");
            m_game.Tap("btn_name");
            Type(new string('n', 300));
            m_game.Tap("btn_save");
            Assert.Equal(BowlingShell.Text["EDITOR-NOT_SAVED"], m_game.Item("tooltip").text);
        }
    }
}
