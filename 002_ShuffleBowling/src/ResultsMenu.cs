/*
 * Fills in the end-of-game screen for the game that BowlingShell currently holds, and handles what
 * the player does next. Initialize casts that game to the concrete type for BowlingShell.Mode and
 * shows only that mode's panel: a bowling score with cash awarded, a shuffleboard score, a
 * two-player result, or challenge and editor stars. Update keeps the cash label in step with the
 * persisted "cash" setting. The back key and the "quit" action share Quit, which destroys the game
 * and routes to a menu that depends on the mode. "play" restarts the same game, and "next" loads
 * the following challenge config.
 */
using System;

using Noodles.Game;
using Noodles.Rendering;

using ShuffleBowling.Game;

using Noodles;
using Noodles.IO;
using Noodles.FengShui;
using ShuffleBowling.Menu;

namespace ShuffleBowling
{
    public class ResultsMenu : BowlingMenu
    {
        /// <summary>
        /// Captured at construction and cast in Initialize to the type for the current mode, so a
        /// mode and game type that do not match throw InvalidCastException.
        /// </summary>
        private BaseGame _game;
        /// <summary>
        /// IntValue holds the number currently shown, so Update only rewrites and re-measures the
        /// label when the persisted cash changes.
        /// </summary>
        private BowlingMenuItem m_cashItem;

        public ResultsMenu(BowlingMenuSystem parent)
            : base(parent)
        {
            _game = BowlingShell.GetGame();
            _game.Unpause();
        }

        public override bool HandleBackKey()
        {
            // The back key is handled like the quit action.
            Quit();
            return true;
        }

        public override void Initialize()
        {
            base.Initialize();

            int totalCash = PersistentSettings.GetInt("cash");
            m_cashItem = (BowlingMenuItem)Items["cash"];
            m_cashItem.text = "$"+totalCash;
            m_cashItem.IntValue = totalCash;
            m_cashItem.Measure();

            // Both panels are hidden first, so only the one the mode's case re-enables is shown.
            Items["score_ui"].visible = false;
            Items["stars_ui"].visible = false;
            switch (BowlingShell.Mode)
            {
                case GameMode.Bowling:
                    Items["score_ui"].visible = true;
                    int score = ((BowlingGame)_game).GetScore(1);
                    Items["score_ui"].children["score"].text = score.ToString();
                    // The bowling score itself is passed as the cash award; Update then picks up
                    // the new persisted total.
                    BowlingShell.AwardCash(score);
                    break;

                case GameMode.Shuffleboard:
                    Items["score_ui"].visible = true;
                    Items["score_ui"].children["score"].text = ((ShuffleGame)_game).Score.ToString();
                    break;

                case GameMode.Shuffleboard_2P:
                    MenuItem ppnode = Items["passnplay_ui"];
                    ppnode.visible = true;
                    PassAndPlayGame game = (PassAndPlayGame)_game;
                    int score1 = game.GetPlayerScore(0);
                    int score2 = game.GetPlayerScore(1);
                    string winner;
                    // A tie falls to the else branch and names player 2. Both branches put the
                    // lower score first, e.g. 7 against 4 shows "4-7" with winner "1".
                    if (score1 > score2)
                    {
                        winner = "1";
                        ppnode.children["score"].text = score2 + "-" + score1;
                    }
                    else
                    {
                        winner = "2";
                        ppnode.children["score"].text = score1 + "-" + score2;
                    }
                    ppnode.children["score"].Measure();
                    // The winner's number is substituted into the localized template that is
                    // looked up by the item's text_key.
                    ppnode.children["text"].text = BowlingShell.Substitute(BowlingShell.Text[ppnode.children["text"].text_key], winner);
                    ppnode.children["text"].Measure();
                    break;

                case GameMode.Editor:
                case GameMode.Challenge:
                    {
                        PuzzleGame puzzleGame = (PuzzleGame)_game;
                        Items["stars_ui"].visible = true;
                        if (BowlingShell.Mode == GameMode.Challenge)
                        {
                            // Pages are shown 1-based and levels as stored, e.g. page 0, level 5
                            // shows "1-5".
                            int page = BowlingShell.CurrentChallengePage + 1;
                            int level = BowlingShell.CurrentChallengeLevel;
                            Items["level"].visible = true;
                            Items["level"].text = page.ToString() + "-" + level;
                            Items["level"].Measure();

                            // See if the next level can be played
                            int nextlevel = PersistentSettings.GetInt(_game.LoadedConfig);
                            Items["btn_next"].visible = nextlevel > 0;

                            // From level 11 on, next is also hidden while the following page still
                            // needs stars.
                            if (BowlingShell.CurrentChallengeLevel >= 11 && BowlingShell.StarsNeededForLevel(BowlingShell.CurrentChallengePage + 1) > 0)
                            {
                                Items["btn_next"].visible = false;
                            }
                        }

                        Items["stars_ui"].children["score"].text = puzzleGame.Score.ToString();
                        Items["stars"].initial_frame = puzzleGame.Stars;

                        MenuItem pointsneeded = Items["stars_ui"].children["points_needed"];

                        // The points-needed line is formatted from the localized template only
                        // when points remain; otherwise it is hidden.
                        if (puzzleGame.PointsNeeded > 0)
                        {
                            pointsneeded.text = String.Format(BowlingShell.Text[pointsneeded.text_key], puzzleGame.PointsNeeded);
                            pointsneeded.visible = true;
                        }
                        else
                        {
                            pointsneeded.visible = false;
                        }

                        Items["stars_ui"].Prepare();
                        break;
                    }
            }

            Items["score"].Prepare();
        }

        private void Quit()
        {
            switch(BowlingShell.Mode)
            {
                case GameMode.Challenge:
                    // Challenge and default modes destroy the game before leaving. Editor mode
                    // does not, and returns to the editor.
                    BowlingShell.DestroyGame();
                    parent.back("mainmenu");
                    parent.set("level_select");
                    break;

                case GameMode.Editor:
                    parent.back("editor");
                    break;

                default:
                    BowlingShell.DestroyGame();
                    parent.back("mainmenu");
                    break;
            }
        }

        public override bool HandleAction(MenuItem item, string action)
        {
            bool retValue = base.HandleAction(item, action);
            switch (action)
            {
                case "quit":
                    Quit();
                    break;
                case "play":
                        // Replays the same config and pops this menu to return to play.
                        _game.StartNewGame();
                        parent.back();
                        break;
                case "next":
                    {
                        // From level 11 on, the page index advances only while it is below 2, so
                        // page 2 stays page 2. Play then returns to level select instead of
                        // loading a level.
                        if (BowlingShell.CurrentChallengeLevel>=11)
                        {
                            int pageCount = 3;
                            if (BowlingShell.CurrentChallengePage < pageCount - 1)
                            {
                                BowlingShell.CurrentChallengePage++;
                            }

                            BowlingShell.DestroyGame();
                            parent.back("mainmenu");
                            parent.set("level_select");
                        }
                        else
                        {
                            BowlingShell.CurrentChallengeLevel++;
                            if (BowlingShell.CurrentChallengeLevel >= 12)
                            {
                                BowlingShell.CurrentChallengeLevel = 0;
                                BowlingShell.CurrentChallengePage++;
                            }

                            // Config names use the same 1-based page format as the level label,
                            // e.g. page 0, level 4 gives "1-4".
                            string newConfig = String.Format("{0}-{1}", BowlingShell.CurrentChallengePage + 1, BowlingShell.CurrentChallengeLevel);


                            _game.LoadConfig(newConfig);
                            _game.StartNewGame();
                            parent.back();
                        }
                    }

                    break;
            }

            return retValue;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The persisted cash is read on every update, so changes made after Initialize, such
            // as AwardCash, reach the label.
            int totalCash = PersistentSettings.GetInt("cash");
            if (totalCash != m_cashItem.IntValue)
            {
                m_cashItem.IntValue = totalCash;
                m_cashItem.text = "$"+totalCash;
                m_cashItem.Measure();
            }
        }
    }
}
