using System;
using Noodles.FengShui;
using Noodles.IO;
using ShuffleBowling;
using ShuffleBowling.Game;
using Xunit;

namespace Tests
{
    // Jobs 4, 10 and 11 (bowling, its results screen, the pause panel), each as a player runs it
    // from the main menu, through one game that the tests share in the order written.
    [Collection("Graphics")]
    [TestCaseOrderer("Tests.WrittenOrder", "Tests")]
    public class JobBowlingTests : IClassFixture<GameDriver>
    {
        // Where the puck rests on the screen at the start of a turn, and where the finger lets go.
        const int PUCK_X = 240, PUCK_Y = 705, THROW_Y = 450;

        readonly GameDriver m_game;

        public JobBowlingTests(GameDriver game)
        {
            m_game = game;
        }

        // From the main menu (after the splash, or after a quit) to a new bowling game.
        BowlingGame StartBowling()
        {
            m_game.WaitForMenu("mainmenu", 1500);
            PersistentSettings.SetBool("saved_game", false);
            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");
            m_game.Tap("bowl");
            m_game.Frames(2);
            m_game.Tap("btn_start");
            m_game.WaitForMenu("game", 600);
            return (BowlingGame)BowlingShell.GetGame();
        }

        // A flick from the puck up the table once the game is aiming.
        void Throw(BowlingGame game)
        {
            m_game.WaitFor(() => game.IsAiming(), 1500, "the game to aim");
            m_game.Flick(PUCK_X, PUCK_Y, PUCK_X, THROW_Y, 4);
        }

        // Throws and taps through every shot (a tap fast-forwards the puck, skips the settle and the
        // replay, and ends the score display) until the results open; returns the states seen.
        System.Collections.Generic.List<GameState> PlayToResults(BowlingGame game)
        {
            var states = new System.Collections.Generic.List<GameState>();
            BaseGame.GameStateChangedEvent seen = (from, to) => states.Add(to);
            game.GameStateChanged += seen;
            for (int i = 0; i < 2000 && m_game.MenuName == "game"; i++)
            {
                if (game.IsAiming())
                {
                    m_game.Flick(PUCK_X, PUCK_Y, PUCK_X, THROW_Y, 4);
                }
                else if (game.State == GameState.Aiming || game.State == GameState.None)
                {
                    m_game.Frames(1);
                }
                else
                {
                    m_game.Tap(240, 400);
                }
            }
            game.GameStateChanged -= seen;
            m_game.WaitForMenu("results", 300);
            return states;
        }

        // Job 4 ========================================================================

        [Fact]
        public void BowlingTenFramesAreThrownScoredAndPaid()
        {
            BowlingGame game = StartBowling();
            Assert.Equal(GameMode.Bowling, game.Mode);
            Assert.Equal(10, game.Pins.Count());
            Assert.True(m_game.Item("mini_scoreboard").visible);

            // The first flick sends the puck into the pins; the pins it knocks over are counted for
            // the first ball and leave the table.
            Throw(game);
            Assert.Equal(GameState.PhysicsSimulation, game.State);
            m_game.WaitFor(() => game.Frames[0].Balls[0] >= 0, 900, "the first ball to be scored");
            int down = game.Frames[0].Balls[0];
            Assert.InRange(down, 1, 10);
            int standing = 0;
            foreach (var pin in game.Pins)
            {
                if (pin.Enabled)
                {
                    standing++;
                }
            }
            Assert.Equal(10 - down, standing);

            int cashBefore = PersistentSettings.GetInt("cash");
            var states = PlayToResults(game);

            // Ten frames, nine of two balls and a tenth of three, all thrown, scored as bowling
            // scores them: a strike adds the next two balls, a spare the next one.
            int expected = 0;
            int[] balls = new int[21];
            int n = 0;
            foreach (BowlingFrame frame in game.Frames)
            {
                Assert.True(frame.IsComplete);
                foreach (int ball in frame.Balls)
                {
                    if (ball >= 0)
                    {
                        balls[n++] = ball;
                    }
                }
            }
            for (int f = 0, b = 0; f < 10; f++)
            {
                if (f == 9)
                {
                    expected += balls[b] + balls[b + 1] + (balls[b] + balls[b + 1] >= 10 ? balls[b + 2] : 0);
                }
                else if (balls[b] == 10)
                {
                    expected += 10 + balls[b + 1] + balls[b + 2];
                    b += 1;
                }
                else
                {
                    expected += balls[b] + balls[b + 1] + (balls[b] + balls[b + 1] == 10 ? balls[b + 2] : 0);
                    b += 2;
                }
            }
            BowlingFrame tenth = game.Frames[9];
            Assert.Equal(3, tenth.Balls.Length);
            Assert.Equal(tenth.IsStrike || tenth.IsSpare, tenth.Balls[2] >= 0);
            Assert.Equal(expected, tenth.Total);
            Assert.Equal(expected, game.GetScore(0));

            // Every shot that clears the pins is replayed; a strike earns its achievement.
            bool cleared = false;
            foreach (BowlingFrame frame in game.Frames)
            {
                cleared |= frame.IsStrike || frame.IsSpare;
            }
            Assert.Equal(cleared, states.Contains(GameState.Replay));
            if (game.Frames.Exists(f => f.IsStrike))
            {
                Assert.True(InternalPersistentSettings.GetBool("ach_x_marks_the_spot"));
            }

            // The results show the score and pay it as cash on top of what the shots paid.
            Assert.Equal(expected.ToString(), m_game.Item("score_ui").children["score"].text);
            Assert.True(m_game.Item("score_ui").visible);
            Assert.False(m_game.Item("btn_next").visible);
            int cash = PersistentSettings.GetInt("cash");
            Assert.True(cash >= cashBefore + expected);
            Assert.Equal("$" + cash, m_game.Item("cash").text);
            // The finished game is no longer offered to Continue.
            Assert.False(PersistentSettings.GetBool("saved_game"));
        }

        // Job 10 =======================================================================

        [Fact]
        public void ResultsPlayAgainStartsOverAndQuitLeavesForTheMainMenu()
        {
            m_game.WaitForMenu("results", 300);
            BowlingGame game = (BowlingGame)BowlingShell.GetGame();

            // Play again: the same game from its first frame, back on the gameplay screen.
            m_game.Tap("btn_play");
            m_game.WaitForMenu("game", 300);
            Assert.Same(game, BowlingShell.GetGame());
            Assert.Equal(0, game.CurrentFrame.Index);
            Assert.All(game.Frames, f => Assert.Equal(-1, f.Balls[0]));
            Assert.True(PersistentSettings.GetBool("saved_game"));
            Throw(game);
            m_game.WaitFor(() => game.Frames[0].Balls[0] >= 0, 900, "the first ball of the new game");

            // Finished again, Quit goes to the main menu and ends the game.
            PlayToResults(game);
            m_game.Tap("btn_quit");
            m_game.WaitForMenu("mainmenu");
            Assert.Null(BowlingShell.GetGame());
            Assert.False(PersistentSettings.GetBool("saved_game"));
        }

        // Job 11 =======================================================================

        [Fact]
        public void BackPausesResumesRestartsAndQuitsToContinue()
        {
            BowlingGame game = StartBowling();
            Throw(game);
            m_game.WaitFor(() => game.Frames[0].Balls[0] >= 0 && game.IsAiming(), 900, "the second ball of the first frame");
            int first = game.Frames[0].Balls[0];

            // Back pauses: the panel shows and the game stands still until Back again.
            m_game.Back();
            Assert.True(game.IsPaused());
            m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
            float time = game.ElapsedTime;
            m_game.Frames(30);
            Assert.Equal(time, game.ElapsedTime);
            m_game.Back();
            Assert.False(game.IsPaused());
            m_game.WaitFor(() => !m_game.Item("pause-ui").visible, 100, "the panel to go");

            // Resume on the panel does the same.
            m_game.Back();
            m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
            m_game.Tap("btn_resume");
            Assert.False(game.IsPaused());
            m_game.WaitFor(() => !m_game.Item("pause-ui").visible, 100, "the panel to go");

            // Restart asks first; yes starts the line over from the first frame with all pins up.
            m_game.Back();
            m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
            m_game.Tap("btn_restart");
            m_game.WaitFor(() => m_game.Item("reset-ui").visible && m_game.Item("reset-ui").state == MenuItemState.Normal, 100, "the restart question");
            Assert.False(game.IsPaused());
            m_game.Tap("btn_yes");
            m_game.Frames(10);
            Assert.Equal(0, game.CurrentFrame.Index);
            Assert.Equal(-1, game.Frames[0].Balls[0]);
            Assert.All(game.Pins, p => Assert.True(p.Enabled));

            // A ball, then Quit from the panel: the main menu, and the game waits for Continue.
            Throw(game);
            m_game.WaitFor(() => game.Frames[0].Balls[0] >= 0 && game.IsAiming(), 900, "the first ball after the restart");
            first = game.Frames[0].Balls[0];
            m_game.Back();
            m_game.WaitFor(() => m_game.Item("pause-ui").visible && m_game.Item("pause-ui").state == MenuItemState.Normal, 100, "the pause panel");
            m_game.Tap("btn_quit");
            m_game.WaitForMenu("mainmenu");
            Assert.Null(BowlingShell.GetGame());
            Assert.True(PersistentSettings.GetBool("saved_game"));
            Assert.Equal((int)GameMode.Bowling, PersistentSettings.GetInt("saved_game_mode"));

            m_game.Tap("play_game");
            m_game.WaitFor(() => m_game.Item("newgame_popup").visible && m_game.Item("newgame_popup").state == MenuItemState.Normal, 60, "the saved game popup");
            m_game.Tap("btn_continue");
            m_game.WaitForMenu("game", 600);
            BowlingGame continued = (BowlingGame)BowlingShell.GetGame();
            Assert.NotSame(game, continued);
            Assert.Equal(0, continued.CurrentFrame.Index);
            Assert.Equal(first, continued.Frames[0].Balls[0]);
            Assert.Equal(-1, continued.Frames[0].Balls[1]);
            int up = 0;
            foreach (var pin in continued.Pins)
            {
                if (pin.Enabled)
                {
                    up++;
                }
            }
            Assert.Equal(10 - first, up);
            Throw(continued);
            m_game.WaitFor(() => continued.Frames[0].Balls[1] >= 0, 900, "the second ball");
        }
    }
}
