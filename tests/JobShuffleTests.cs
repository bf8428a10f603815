using System.Collections.Generic;
using Noodles.FengShui;
using Noodles.IO;
using ShuffleBowling;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;
using Xunit;

namespace Tests
{
    // Jobs 5 and 6, each played as a player plays it: from the main menu through the mode select
    // and the loading screen, flicking every puck (a tap skips the slide), to the results screen.
    [Collection("Graphics")]
    [TestCaseOrderer("Tests.WrittenOrder", "Tests")]
    public class JobShuffleTests : IClassFixture<GameDriver>
    {
        readonly GameDriver m_game;

        public JobShuffleTests(GameDriver game)
        {
            m_game = game;
        }

        // From wherever the last test left the game (the results screen quits to the main menu), on
        // through Play and the mode select to the chosen mode's game.
        void StartMode(string key)
        {
            m_game.WaitFor(() => m_game.MenuName != null && m_game.MenuName != "splash", 1500, "the end of the splash");
            m_game.WaitFor(() => m_game.Menus.nextMenu == null && m_game.CurrentMenu.state == MenuState.Active, 300, "a menu at rest");
            if (m_game.MenuName == "results")
            {
                m_game.Tap("btn_quit");
            }
            m_game.WaitForMenu("mainmenu");
            PersistentSettings.SetBool("saved_game", false);
            m_game.Tap("play_game");
            m_game.WaitForMenu("mode_select");
            m_game.Tap(key);
            m_game.Frames(2);
            m_game.Tap("btn_start");
            m_game.WaitForMenu("game", 600);
        }

        // A flick from the puck's resting place up the screen; a tap then skips the rest of the slide.
        void Flick(BaseGame game, int shot)
        {
            int[] xs = { 240, 200, 280, 240, 220, 260, 240, 240 };
            int[] ys = { 350, 330, 330, 300, 320, 320, 360, 290 };
            m_game.Flick(240, 705, xs[shot % 8], ys[(shot + shot / 8) % 8], 4);
            m_game.Frames(1);
            Assert.Equal(GameState.PhysicsSimulation, game.State);
            m_game.Tap(240, 200);
        }

        // The zone a puck lies in, from the table's scoring lines point1..point4 (4 is the hanger,
        // past point4); 0 short of point1 or off the table.
        static int Zone(Prop puck, BaseGame game)
        {
            if (puck.Position.Y < game.TableSurfaceY)
            {
                return 0;
            }
            for (int zone = 4; zone >= 1; zone--)
            {
                if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point" + zone).M43)
                {
                    return zone;
                }
            }
            return 0;
        }

        // Job 5 ========================================================================

        [Fact]
        public void ShuffleboardPlaysSevenRoundsOfFourPucksScoresTheZonesAndPaysCash()
        {
            StartMode("shuffle");
            ShuffleGame game = (ShuffleGame)BowlingShell.GetGame();
            Assert.Equal(GameMode.Shuffleboard, game.Mode);
            Assert.True(m_game.Item("shuffleboard").visible);

            int[] zoneCash = { 0,
                (int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone1"), (int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone2"),
                (int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone3"), (int)BowlingShell.GetParameterAsFloat("shuffle_cash_hanger") };
            int cash = PersistentSettings.GetInt("cash");
            int score = 0;
            bool hanger = false;
            List<int> roundScores = new List<int>();
            // The round's pucks as they lie when the scoring starts.
            game.GameStateChanged += (previous, next) =>
            {
                if (next == GameState.Scoring)
                {
                    Assert.Equal(ShuffleGame.MAX_NUM_PUCKS, game.Pucks.Count());
                    int round = 0;
                    for (int i = 0; i < game.Pucks.Count(); i++)
                    {
                        int zone = Zone(game.Pucks[i], game);
                        round += zone;
                        cash += zoneCash[zone];
                        hanger |= zone == 4;
                    }
                    roundScores.Add(round);
                }
            };

            for (int round = 1; round <= 7; round++)
            {
                for (int puck = 0; puck < ShuffleGame.MAX_NUM_PUCKS; puck++)
                {
                    m_game.WaitFor(() => game.State == GameState.Aiming, 300, "aiming");
                    Assert.Equal(round, game.Round);
                    Assert.Equal(puck, game.Pucks.Count());
                    Flick(game, (round - 1) * 4 + puck);
                }
                // Each scoring puck is shown in turn and counted.
                m_game.WaitFor(() => game.State != GameState.Scoring && game.State != GameState.PhysicsSimulation, 900, "the end of the scoring");
                score += roundScores[round - 1];
                Assert.Equal(score, game.Score);
                if (round < 7)
                {
                    // The next round starts on a clear table, and is saved.
                    Assert.Equal(round + 1, game.Round);
                    Assert.Equal(0, game.Pucks.Count());
                    Assert.True(PersistentSettings.GetBool("saved_game"));
                }
            }

            // After the seventh round: the results, with the score, and the final cash of the score
            // times the multiplier on top of the cash for each zone.
            m_game.WaitForMenu("results");
            Assert.Equal(score.ToString(), m_game.Item("score_ui").children["score"].text);
            Assert.True(m_game.Item("score_ui").visible);
            cash += (int)(score * BowlingShell.GetParameterAsFloat("shuffle_cash_multiplier"));
            Assert.Equal(cash, PersistentSettings.GetInt("cash"));
            Assert.Equal("$" + cash, m_game.Item("cash").text);
            Assert.Equal(hanger, InternalPersistentSettings.GetBool("ach_hanger"));
            Assert.Contains(roundScores, s => s > 0);
            // The game is over: Continue no longer offers it.
            Assert.False(PersistentSettings.GetBool("saved_game"));
        }

        // Job 6 ========================================================================

        [Fact]
        public void PassAndPlayAlternatesTheTwoPlayersScoresLikeCurlingAndEndsAt15()
        {
            StartMode("shuffle_2P");
            PassAndPlayGame game = (PassAndPlayGame)BowlingShell.GetGame();
            Assert.Equal(GameMode.Shuffleboard_2P, game.Mode);
            int cash = PersistentSettings.GetInt("cash");

            int[] expected = new int[2];
            int opener = 0;
            // The round's pucks as they lie when the scoring starts: the player with the farthest
            // scoring puck scores each of theirs beyond the other player's farthest.
            game.GameStateChanged += (previous, next) =>
            {
                if (next == GameState.Scoring)
                {
                    Assert.Equal(8, game.Pucks.Count());
                    float[] best = { game.TableFrontZ, game.TableFrontZ };
                    for (int i = 0; i < game.Pucks.Count(); i++)
                    {
                        Puck puck = game.Pucks[i];
                        if (Zone(puck, game) > 0 && puck.Position.Z < best[puck.PlayerId])
                        {
                            best[puck.PlayerId] = puck.Position.Z;
                        }
                    }
                    if (best[0] == best[1])
                    {
                        return;
                    }
                    int leader = best[0] < best[1] ? 0 : 1;
                    for (int i = 0; i < game.Pucks.Count(); i++)
                    {
                        Puck puck = game.Pucks[i];
                        if (puck.PlayerId == leader && Zone(puck, game) > 0 && puck.Position.Z < best[1 - leader])
                        {
                            expected[leader] += Zone(puck, game);
                        }
                    }
                    opener = leader;
                }
            };

            int shot = 0;
            for (int round = 1; m_game.MenuName == "game"; round++)
            {
                Assert.True(round < 20, "no winner after 20 rounds");
                // The round is opened by the player who scored the last one; then the turns pass
                // between the two, four pucks each.
                int player = opener;
                for (int puck = 0; puck < 8; puck++)
                {
                    m_game.WaitFor(() => game.State == GameState.Ready, 300, "the next turn");
                    m_game.WaitFor(() => m_game.Item("ready-ui").IsShown(), 30, "the player's panel");
                    Assert.Equal(round, game.Round);
                    Assert.Equal(player, game.Player);
                    Assert.Equal(BowlingShell.Text["PLAYER"] + " " + (player + 1), m_game.Item("ready-ui").children["player"].text);
                    // The player taps to start the turn, then flicks.
                    m_game.Tap(240, 200);
                    m_game.WaitFor(() => game.State == GameState.Aiming, 30, "aiming");
                    Flick(game, shot++);
                    Assert.Equal(player, game.Pucks[game.Pucks.Count() - 1].PlayerId);
                    player = 1 - player;
                }
                m_game.WaitFor(() => game.State != GameState.Scoring && game.State != GameState.PhysicsSimulation, 900, "the end of the scoring");
                Assert.Equal(expected[0], game.GetPlayerScore(0));
                Assert.Equal(expected[1], game.GetPlayerScore(1));
                if (m_game.MenuName == "game" && game.State != GameState.None)
                {
                    Assert.True(expected[0] < PassAndPlayGame.POINTS_TO_WIN && expected[1] < PassAndPlayGame.POINTS_TO_WIN);
                    Assert.True(PersistentSettings.GetBool("saved_game"));
                }
            }

            // The first to 15 wins; the results show the winner and "lower-higher".
            m_game.WaitForMenu("results");
            int winner = expected[0] > expected[1] ? 1 : 2;
            Assert.True(expected[winner - 1] >= PassAndPlayGame.POINTS_TO_WIN);
            Assert.True(m_game.Item("passnplay_ui").visible);
            Assert.Equal(BowlingShell.Substitute(BowlingShell.Text["RESULTS_WINNER"], winner.ToString()), m_game.Item("passnplay_ui").children["text"].text);
            Assert.Equal(System.Math.Min(expected[0], expected[1]) + "-" + System.Math.Max(expected[0], expected[1]), m_game.Item("passnplay_ui").children["score"].text);
            // Two players on one phone earn no cash.
            Assert.Equal(cash, PersistentSettings.GetInt("cash"));
            Assert.False(PersistentSettings.GetBool("saved_game"));
        }
    }
}
