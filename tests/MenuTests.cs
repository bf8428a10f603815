/*
 * Builds a small menu from the XML in Source, writes it with ContentGen's MenuWriter into the
 * output's Content/Menus as menutest.xnb, and loads it through a menu system whose menus record
 * every action they handle. The tests check the loaded item tree, drawing to the back buffer, a
 * tap running a button's actions, item transitions and scrolling, and the swap from one menu to
 * the next. Step advances one menu and Process advances the whole menu system, each by a chosen
 * number of milliseconds.
 */
using System;
using System.IO;
using ContentGen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Noodles.FengShui;
using Noodles.Input;
using Noodles.Rendering;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the Graphics collection with the other test classes, so they never run at the same
    /// time.
    /// </summary>
    [Collection("Graphics")]
    public class MenuTests
    {
        /// <summary>
        /// Six top-level items in order: score, panel, play, logo, fillrect and strip. Panel and
        /// strip hold children, and panel's child score repeats a top-level name.
        /// </summary>
        const string Source =
            "<Menu Width='480' Height='800'>" +
            "  <Item name='score' x='10' y='20' width='100' height='50' />" +
            "  <Item name='panel' x='0' y='100' width='480' height='300'>" +
            "    <Item name='score' x='5' y='5' width='10' height='10' />" +
            "    <Item name='inner' x='0' y='0' width='50' height='50'>" +
            "      <Item name='deep' x='20' y='30' width='10' height='10' alignment='HCENTER|VCENTER' />" +
            "    </Item>" +
            "  </Item>" +
            "  <Item name='play' x='140' y='500' width='200' height='100' allowFocus='true' nav_select='start_game, hide panel' />" +
            "  <Item name='logo' x='190' y='650' width='100' height='100' visible='false'" +
            "        trans_in='FADE' trans_in_duration='200' trans_out='FADE' trans_out_duration='200' />" +
            "  <Item name='fillrect' x='0' y='760' width='480' height='40' color='#FFFF0000' />" +
            "  <Item name='strip' x='0' y='420' width='100' height='40' scrolling='true'>" +
            "    <Item name='cell' x='0' y='0' width='300' height='40' />" +
            "  </Item>" +
            "</Menu>";

        [Fact]
        public void GeneratedMenuLoadsWithItsItemsAndChildren()
        {
            using (TestHost game = new TestHost())
            {
                MenuSystem menus = Start();
                Menu menu = menus.Load("menutest");

                Assert.Equal(480, menu.BaseWidth);
                // Count and the integer index cover only the six top-level items, in document
                // order, while lookup by name also finds nested items such as deep.
                Assert.Equal(6, menu.Items.Count);
                Assert.Equal("play", menu.Items[2].name);
                Assert.Equal(MenuItemType.TYPE_PLACEMENT, menu.Items[2].type);
                // nav_select is split at the comma, and the space after the comma is dropped.
                Assert.Equal(new[] { "start_game", "hide panel" }, menu.Items[2].actions_select);
                Assert.False(menu.Items[3].visible);
                Assert.Equal(TransitionStyle.TRANSITION_FADE, menu.Items[3].trans_in);
                Assert.Equal(200L, menu.Items[3].trans_in_duration);

                MenuItem deep = menu.Items["deep"];
                Assert.Equal(Noodles.Alignment.HCENTER | Noodles.Alignment.VCENTER, deep.alignment);
                Assert.Same(menu.Items["inner"], deep.parent);
                Assert.Same(menu.Items["panel"], deep.parent.parent);
                // The top-level "score" wins over the panel's child of the same name.
                Assert.Same(menu.Items[0], menu.Items["score"]);
                Assert.Equal("score", menu.Items["panel"].children[0].name);
                // An unknown name gives null rather than an exception.
                Assert.Null(menu.Items["missing"]);
            }
        }

        [Fact]
        public void CurrentMenuDrawsItsItems()
        {
            using (TestHost game = new TestHost())
            {
                MenuSystem menus = Start();
                // With no menu current yet, set by name makes menutest current at once, so the
                // draw below shows it.
                menus.set("menutest");
                Graphics graphics = Graphics.Create(480, 800);
                GraphicsDevice device = game.GraphicsDevice;
                device.Clear(Microsoft.Xna.Framework.Color.Black);

                menus.BeginDraw(graphics);
                menus.Draw(graphics);
                menus.EndDraw(graphics);

                Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[480 * 800];
                device.GetBackBufferData(pixels);
                // The index is row × 480 + column: (240, 780) lies in fillrect (y 760–800), which
                // the test expects red, and (240, 700) lies in the hidden logo's area, so it stays
                // black.
                Assert.Equal(Microsoft.Xna.Framework.Color.Red, pixels[780 * 480 + 240]);
                Assert.Equal(Microsoft.Xna.Framework.Color.Black, pixels[700 * 480 + 240]);
            }
        }

        [Fact]
        public void TapOnAButtonRunsItsActionsThroughTheMenu()
        {
            using (TestHost game = new TestHost())
            {
                MenuSystem menus = Start();
                RecordingMenu menu = (RecordingMenu)menus.Load("menutest");
                Noodles.Game.GameTime time = new Noodles.Game.GameTime();

                // (240, 550) is inside play (x 140–340, y 500–600); a press followed by a release
                // 60 ms later makes the tap.
                menu.HandleTouch(time, new TouchLocation { X = 240, Y = 550, State = TouchState.Pressed, Time = 0 });
                bool handled = menu.HandleTouch(time, new TouchLocation { X = 240, Y = 550, State = TouchState.Released, Time = 60 });

                Assert.True(handled);
                // RecordingMenu logs each action before the base class runs it; the base class's
                // handling of "hide panel" leaves the panel hidden and invisible.
                Assert.Equal(new[] { "start_game", "hide panel" }, menu.Actions.ToArray());
                Assert.True(menu.Items["panel"].isHidden);
                Assert.False(menu.Items["panel"].visible);
            }
        }

        [Fact]
        public void TransitionsEndInTheStatesTheGameWaitsFor()
        {
            using (TestHost game = new TestHost())
            {
                MenuSystem menus = Start();
                Menu menu = menus.Load("menutest");
                MenuItem logo = menu.Items["logo"];

                // As SplashMenu does: show, wait for Hold, hide, wait until hidden.
                logo.Show(100);
                Assert.Equal(MenuItemState.STATE_TRANSITION_IN, logo.state);
                Step(menu, 150);
                // 150 ms is not yet enough to reach Hold; after 350 ms in all the logo holds at
                // full alpha, 255.
                Assert.NotEqual(MenuItemState.Hold, logo.state);
                Step(menu, 200);
                Assert.Equal(MenuItemState.Hold, logo.state);
                Assert.Equal(255, logo.alpha);

                // Hiding by name through the menu starts the logo's 200 ms trans_out, so 250 ms
                // later it is hidden and invisible.
                menu.Hide("logo");
                Assert.Equal(MenuItemState.STATE_TRANSITION_OUT, logo.state);
                Step(menu, 250);
                Assert.False(logo.visible);
                Assert.Equal(MenuItemState.Hidden, logo.state);

                // A drag of a few pixels sets a scrolling strip moving, and it glides on, slowing.
                MenuItem strip = menu.Items["strip"];
                strip.ItemDragged(6, 0);
                Step(menu, 16);
                float first = strip.scroll_x;
                Step(menu, 16);
                Assert.True(first < 0 && strip.scroll_x < first, "scroll " + first + ", then " + strip.scroll_x);
                // The second 16 ms step must move less than the first one did from 0: if first is
                // −4, scroll_x must end between −8 and −4.
                Assert.True(first - strip.scroll_x < -first);
            }
        }

        [Fact]
        public void SetSwapsMenusOnceTheOldOneHasTransitionedOut()
        {
            using (TestHost game = new TestHost())
            {
                MenuSystem menus = Start();
                Menu first = menus.Load("menutest");
                menus.set(first);
                // Show(0) leaves the logo shown, which gives the first menu an item with a
                // fade-out to wait on.
                first.Items["logo"].Show(0);

                // With a menu already current, set loads the new menu into nextMenu and starts the
                // current one transitioning out instead of swapping at once.
                menus.set("menutest");
                Menu second = menus.nextMenu;
                Assert.Same(first, menus.currentMenu);
                Assert.Equal(Menu.STATE_TRANSITION_OUT, first.state);

                // The logo's 200 ms fade out keeps the first menu busy.
                Process(menus, 100);
                Assert.Same(first, menus.currentMenu);
                Process(menus, 150);
                // After 250 ms the 200 ms fade-out is over; the test checks for the swap only
                // after one more 16 ms pass.
                Process(menus, 16);
                Assert.Same(second, menus.currentMenu);
                Assert.Equal(MenuState.Active, second.state);
            }
        }

        // The test menu, written by the generator into Content/Menus, and a menu system over it.
        static MenuSystem Start()
        {
            // Written into the test output folder on every call, replacing any earlier file.
            string dir = Path.Combine(AppContext.BaseDirectory, "Content", "Menus");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "menutest.xnb"), MenuWriter.Write(Source));
            InputManager.Initialize(new Noodles.Game.NoodlesGame("MenuTests"));
            return new RecordingMenuSystem();
        }

        /// <summary>
        /// A fresh GameTime on each call carries only the elapsed ms, with total time zero.
        /// </summary>
        static void Step(Menu menu, int ms)
        {
            Noodles.Game.GameTime time = new Noodles.Game.GameTime();
            time.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
            menu.Update(time);
        }

        static void Process(MenuSystem menus, int ms)
        {
            Noodles.Game.GameTime time = new Noodles.Game.GameTime();
            time.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
            menus.Process(time);
        }

        /// <summary>
        /// Records every action, then passes it to the base class so its normal effects, such as
        /// hiding an item, still happen.
        /// </summary>
        class RecordingMenu : Menu
        {
            public System.Collections.Generic.List<string> Actions = new System.Collections.Generic.List<string>();

            public RecordingMenu(MenuSystem parent) : base(parent) { }

            public override bool HandleAction(MenuItem item, string action)
            {
                Actions.Add(action);
                return base.HandleAction(item, action);
            }
        }

        class RecordingMenuSystem : MenuSystem
        {
            /// <summary>
            /// Uses the same 480×800 base and content-relative paths as PlainMenuSystem; CreateMenu
            /// returns a RecordingMenu, which the tap test casts to.
            /// </summary>
            public RecordingMenuSystem() : base(new Noodles.Collections.Dictionary<string, string>(), 480, 800)
            {
                MenuPath = "Menus/";
                AssetPath = "Assets/";
            }

            public override Menu CreateMenu(string name)
            {
                return new RecordingMenu(this);
            }
        }
    }
}
