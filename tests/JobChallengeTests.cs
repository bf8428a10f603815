using System;
using System.Linq;
using Noodles.FengShui;
using Noodles.IO;
using ShuffleBowling;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using Xunit;

namespace Tests
{
    // Jobs 7 (challenge levels) and 9 (practice and flick calibration), each run from the main
    // menu as a player runs it, in one game.
    [Collection("Graphics")]
    [TestCaseOrderer("Tests.WrittenOrder", "Tests")]
    public class JobChallengeTests : IClassFixture<GameDriver>
    {
        readonly GameDriver m_game;

        public JobChallengeTests(GameDriver game)
        {
            m_game = game;
        }

        void Home()
        {
            m_game.WaitForMenu("mainmenu", 1500);
            PersistentSettings.SetBool("saved_game", false);
        }

        // The page's tiles as the level select shows them.
        MenuItem[] Tiles()
        {
            m_game.WaitFor(() => m_game.Item("scrollbox").state == MenuItemState.Normal, 120, "the page");
            return m_game.Item("scrollbox").children.ToArray();
        }

        // Job 7 ========================================================================

        [Fact]
        public void ChallengeLevelsUnlockByStarsPlayToStarsAndGoOnToTheNext()
        {
            Home();
            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");
            m_game.Tap("challenge");
            m_game.Frames(2);
            m_game.Tap("btn_start");
            m_game.WaitForMenu("level_select", 600);

            // A new player: page 1 holds levels 1-0 .. 1-11, side by side in rows, and only the
            // first is open.
            MenuItem[] tiles = Tiles();
            Assert.Equal(12, tiles.Length);
            Assert.Equal("1-11", tiles[11].children["text"].text);
            Assert.Equal(tiles[0].x + 112, tiles[1].x);
            Assert.True(tiles[0].enabled);
            Assert.All(tiles[1..], t => Assert.False(t.enabled));

            // Page 2 wants 12 stars: it says so and keeps every level shut.
            m_game.Tap("btn_right");
            m_game.WaitFor(() => m_game.Item("error").visible && Tiles()[0].children["text"].text == "2-0", 120, "page 2");
            Assert.Equal("12", m_game.Item("error").children["count"].text);
            Assert.All(Tiles(), t => Assert.False(t.enabled));

            // One star on 1-0 (an earlier play) opens 1-1, and only that.
            PersistentSettings.SetInt32("1-0", 1);
            m_game.Tap("btn_left");
            m_game.WaitFor(() => Tiles()[0].children["text"].text == "1-0", 120, "page 1");
            tiles = Tiles();
            Assert.True(tiles[1].enabled);
            Assert.False(tiles[2].enabled);
            Assert.Equal(1, tiles[0].children["stars"].frame);

            // Level 1-0 is the table levels.xml gives it: one zone3 down the table.
            m_game.Tap(tiles[0]);
            m_game.WaitForMenu("game", 600);
            PuzzleGame game = (PuzzleGame)BowlingShell.GetGame();
            Assert.Equal("1-0", game.LoadedConfig);
            Assert.Equal(1, game.Goals.Count());
            Assert.Equal("zone3", game.Goals[0].Name);
            Assert.Equal(-20f, game.Goals[0].Position.Z, 2);

            // One round of four pucks, then the results with the stars.
            for (int shot = 0; shot < 4; shot++)
            {
                m_game.WaitFor(() => game.State == GameState.Aiming, 2000, "aiming");
                m_game.Frames(5);
                m_game.Flick(240, 705, 240, 520, 2);
            }
            m_game.WaitForMenu("results", 3000);
            Assert.Equal(game.CalculateStars(), game.Stars);
            Assert.Equal(game.Stars, m_game.Item("stars").frame);
            Assert.Equal(game.Score.ToString(), m_game.Item("stars_ui").children["score"].text);
            Assert.Equal("1-0", m_game.Item("level").text);
            // The best stays stored, so 1-1 stays open and Next is offered.
            Assert.Equal(Math.Max(1, game.Stars), PersistentSettings.GetInt("1-0"));
            Assert.True(m_game.Item("btn_next").visible);

            m_game.Tap("btn_next");
            m_game.WaitForMenu("game", 300);
            Assert.Same(game, BowlingShell.GetGame());
            Assert.Equal("1-1", game.LoadedConfig);
            Assert.Equal(1, BowlingShell.CurrentChallengeLevel);
            Assert.Equal(GameState.Aiming, game.State);
            Assert.Equal(0, game.Score);
        }

        // Job 9 ========================================================================

        [Fact]
        public void CalibrationFromTheOptionsKeepsTheFlickScale()
        {
            m_game.WaitFor(() => m_game.Menus.nextMenu == null && m_game.CurrentMenu.state == MenuState.Active, 300, "a menu at rest");
            if (m_game.MenuName == "game")
            {
                m_game.Back();
                m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
                m_game.Tap("btn_quit");
            }
            Home();
            PersistentSettings.SetInt32("flick_scale", 100);
            m_game.Tap("btn_options");
            m_game.WaitForMenu("help_options");
            m_game.Tap("calibrate");
            m_game.WaitForMenu("game", 600);

            // A practice table: the sensitivity shows inverted, 100 as 50%.
            PracticeGame game = (PracticeGame)BowlingShell.GetGame();
            Assert.Equal(GameMode.Practice, game.Mode);
            Assert.True(m_game.Item("calibrate-ui").visible);
            Assert.Equal("50%", m_game.Item("calibrate-ui").children["value"].text);
            var powers = new System.Collections.Generic.List<float>();
            game.PuckFlicked += powers.Add;
            m_game.Flick(240, 705, 240, 650, 3);
            Assert.True(powers[0] > 0);
            Assert.Equal(1, game.Pucks.Count());

            // More: the same flick throws 10% harder, and the setting is stored at once.
            m_game.Tap("btn_up");
            Assert.Equal(110, PersistentSettings.GetInt("flick_scale"));
            Assert.Equal("40%", m_game.Item("calibrate-ui").children["value"].text);
            m_game.Frames(5);
            m_game.Flick(240, 705, 240, 650, 3);
            Assert.Equal(powers[0] * 1.1f, powers[1], 2);

            // Back leaves practice for the options, ends the practice game, and keeps the setting.
            m_game.Back();
            m_game.WaitForMenu("help_options");
            Assert.Null(BowlingShell.GetGame());
            Assert.False(PersistentSettings.GetBool("saved_game"));
            m_game.Tap("calibrate");
            m_game.WaitForMenu("game", 600);
            Assert.Equal("40%", m_game.Item("calibrate-ui").children["value"].text);
        }
    }
}
