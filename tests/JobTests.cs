using System;
using Microsoft.Xna.Framework;
using Noodles.FengShui;
using Noodles.IO;
using ShuffleBowling;
using ShuffleBowling.Game;
using Xunit;

namespace Tests
{
    // The jobs, each through the program as its start runs it: one game for all of them, driven by
    // taps and the Back key, the tests in the order written. Each starts from the main menu.
    [Collection("Graphics")]
    [TestCaseOrderer("Tests.WrittenOrder", "Tests")]
    public class JobTests : IClassFixture<GameDriver>
    {
        readonly GameDriver m_game;

        public JobTests(GameDriver game)
        {
            m_game = game;
        }

        // Back to the bare main menu from wherever the last test left the game; a running game is
        // left through its pause panel's Quit.
        void Home()
        {
            m_game.WaitFor(() => m_game.MenuName != null && m_game.MenuName != "splash", 600, "the end of the splash");
            for (int i = 0; i < 10; i++)
            {
                m_game.WaitFor(() => m_game.Menus.nextMenu == null && m_game.CurrentMenu.state == MenuState.Active, 300, "a menu at rest");
                if (m_game.MenuName == "mainmenu" && !m_game.Item("newgame_popup").visible && !m_game.Item("overwrite_ui").visible)
                {
                    return;
                }
                m_game.Back();
                if (m_game.MenuName == "game")
                {
                    m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
                    m_game.Tap("btn_quit");
                }
                m_game.Frames(10);
            }
            Assert.Fail("Could not get back to the main menu from " + m_game.MenuName);
        }

        // Job 1 ========================================================================

        [Fact]
        public void StartShowsTheSplashLoadsTheContentAndReachesTheMainMenu()
        {
            // The shell makes the splash on its first update; the logo shows first.
            m_game.WaitForMenu("splash", 100);
            Assert.True(m_game.Item("mgs_logo").visible);
            Assert.False(BowlingShell.IsLoaded());

            // After the logos, the loading text, while the content loads on its thread.
            m_game.WaitFor(() => m_game.Item("loading_ui").visible && m_game.Item("loading_ui").state == MenuItemState.Hold, 400, "the loading text");
            m_game.Frames(2);
            Assert.StartsWith(BowlingShell.Text["LOADING"], m_game.Item("loading").text);

            m_game.WaitForMenu("mainmenu", 900);
            Assert.Equal(new[] { "splash", "mainmenu" }, m_game.History);
            Assert.True(BowlingShell.IsLoaded());
            Assert.Equal(BowlingShell.ShellState.Running, BowlingShell.Instance().State);
            // What the loading thread loads: the room, table and props, and the shop's data.
            Assert.NotNull(BowlingShell.Environment);
            Assert.NotNull(BowlingShell.TableSurface);
            Assert.NotNull(BowlingShell.PinModel);
            Assert.NotNull(BowlingShell.PuckModel);
            Assert.NotNull(BowlingShell.StoreData);
            Assert.Equal(BowlingShell.Text["MENU_PLAY"], m_game.Item("play_game").children["label"].text);
            // The splash is gone from the history, so Back cannot return to it.
            Assert.Empty(m_game.Menus.previousMenus);
        }

        // Job 2 ========================================================================

        [Fact]
        public void PlayWithNoSavedGameOpensTheModeSelect()
        {
            Home();
            PersistentSettings.SetBool("saved_game", false);

            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");

            // Back returns to the main menu.
            m_game.Back();
            m_game.WaitForMenu("mainmenu");
        }

        [Fact]
        public void PlayWithASavedGameOffersContinueAndNew()
        {
            Home();
            PersistentSettings.SetBool("saved_game", true);
            PersistentSettings.SetInt32("saved_game_mode", (int)GameMode.Shuffleboard);

            m_game.Tap("play_game");
            m_game.WaitFor(() => m_game.Item("newgame_popup").visible && m_game.Item("newgame_popup").state == MenuItemState.Normal, 60, "the saved game popup");
            Assert.Equal(BowlingShell.Text["MENU_CONTINUE"], m_game.Item("btn_continue").children["label"].text);
            Assert.Equal(BowlingShell.Text["MENU_NEW_GAME"], m_game.Item("btn_new").children["label"].text);
            Assert.Equal("mainmenu", m_game.MenuName);

            // Back closes the popup and does not quit.
            bool quit = false;
            EventHandler<ExitingEventArgs> exiting = (s, e) => { quit = true; e.Cancel = true; };
            m_game.Game.Exiting += exiting;
            try
            {
                m_game.Back();
                m_game.WaitFor(() => !m_game.Item("newgame_popup").visible, 60, "the popup to close");
                Assert.False(quit);
            }
            finally
            {
                m_game.Game.Exiting -= exiting;
            }

            // New drops the saved game and goes on to the mode select.
            m_game.Tap("play_game");
            m_game.WaitFor(() => m_game.Item("newgame_popup").visible && m_game.Item("newgame_popup").state == MenuItemState.Normal, 60, "the saved game popup");
            m_game.Tap("btn_new");
            m_game.WaitForMenu("mode_select");
            Assert.False(PersistentSettings.GetBool("saved_game"));
        }

        [Fact]
        public void BackOnTheMainMenuQuits()
        {
            Home();
            bool quit = false;
            // The test keeps the game running for the others: it cancels the exit once seen.
            EventHandler<ExitingEventArgs> exiting = (s, e) => { quit = true; e.Cancel = true; };
            m_game.Game.Exiting += exiting;
            try
            {
                m_game.Back();
                m_game.Frames(2);
                Assert.True(quit);
            }
            finally
            {
                m_game.Game.Exiting -= exiting;
            }
        }

        // Job 3 ========================================================================

        void ToModeSelect()
        {
            Home();
            PersistentSettings.SetBool("saved_game", false);
            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");
        }

        [Fact]
        public void EachModeShowsItsTitleAndDescription()
        {
            ToModeSelect();
            // Bowling is chosen when the menu comes in.
            Assert.Equal(GameMode.Bowling, BowlingShell.Mode);
            Assert.Equal(BowlingShell.Text["bowl_title"], m_game.Item("selected_mode").children["title"].text);

            string[] keys = { "shuffle", "challenge", "shuffle_2P", "editor", "bowl" };
            GameMode[] modes = { GameMode.Shuffleboard, GameMode.Challenge, GameMode.Shuffleboard_2P, GameMode.Editor, GameMode.Bowling };
            for (int i = 0; i < keys.Length; i++)
            {
                m_game.Tap(keys[i]);
                m_game.Frames(2);
                Assert.Equal(modes[i], BowlingShell.Mode);
                MenuItem header = m_game.Item("selected_mode");
                Assert.True(header.visible);
                Assert.Equal(BowlingShell.Text[keys[i] + "_title"], header.children["title"].text);
                string description = header.children["description"].children[0].text;
                if (modes[i] == GameMode.Challenge)
                {
                    // The star thresholds from the config fill the placeholders, in order.
                    Assert.DoesNotContain("%", description);
                    string expected = BowlingShell.Text["challenge_description"];
                    expected = BowlingShell.Substitute(expected, BowlingShell.GetParameterAsString("one_star_threshold"));
                    expected = BowlingShell.Substitute(expected, BowlingShell.GetParameterAsString("two_star_threshold"));
                    expected = BowlingShell.Substitute(expected, BowlingShell.GetParameterAsString("three_star_threshold"));
                    Assert.Equal(expected, description);
                }
                else
                {
                    Assert.Equal(BowlingShell.Text[keys[i] + "_description"], description);
                }
                // The chosen mode stands out, 50 to the left of the others.
                foreach (string key in keys)
                {
                    MenuItem button = m_game.Item(key);
                    Assert.Equal(key == keys[i] ? button.placement_x - 50 : button.placement_x, button.x);
                }
            }
        }

        // One mode per way the start goes: a game through the loading screen, the challenge levels,
        // the editor's files. (Shuffleboard and two-player start as bowling does; jobs 5 and 6.)
        [Theory]
        [InlineData("bowl", GameMode.Bowling, "game")]
        [InlineData("challenge", GameMode.Challenge, "level_select")]
        [InlineData("editor", GameMode.Editor, "filelist")]
        public void StartOpensTheChosenMode(string key, GameMode mode, string next)
        {
            ToModeSelect();
            m_game.Tap(key);
            m_game.Frames(2);
            m_game.Tap("btn_start");
            m_game.WaitForMenu(next, 600);
            Assert.Equal(mode, BowlingShell.Mode);
            if (next == "game")
            {
                // The game was built on the loading thread, for the chosen mode, and is running.
                BaseGame game = BowlingShell.GetGame();
                Assert.NotNull(game);
                Assert.Equal(mode, game.Mode);
                Assert.True(game.IsReady);
                // The loading screen is not in the history.
                Assert.DoesNotContain(m_game.Menus.previousMenus.ToArray(), m => m.name == "loading");
            }
        }
    }
}
