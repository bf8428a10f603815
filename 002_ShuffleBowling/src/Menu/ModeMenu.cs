/*
 * Offers a screen for choosing a game mode, and both its menu and the shell read and write
 * BowlingShell.Mode. On load it reselects the previous mode, turning Practice into Bowling.
 * SetGameMode moves the chosen item 50 units left, fills the header title and description from
 * localized text, and puts the three star thresholds into the Challenge description. The
 * "start_game" action then opens the file list for Editor, level select for Challenge, or the
 * loading screen for every other mode.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Noodles;
using Noodles.Font;
using Noodles.Rendering;
using Noodles.Input;
using Noodles.Collections;
using Noodles.FengShui;
using Noodles.Audio;
using Noodles.N3D;
using Noodles.Game;
using Noodles.IO;

using ShuffleBowling.Game;

namespace ShuffleBowling.Menu
{
    public class ModeMenu : BowlingMenu
    {
        public ModeMenu(BowlingMenuSystem parent)
            : base(parent)
        {
        }

        public override void HasLoaded()
        {
            base.HasLoaded();
            // Practice is not offered in this menu's switch, so it is replaced by Bowling before
            // being reselected.
            if (BowlingShell.Mode == GameMode.Practice)
            {
                BowlingShell.Mode = GameMode.Bowling;
            }
            SetGameMode(BowlingShell.Mode);
        }

        /// <summary>
        /// Writes the chosen mode to BowlingShell.Mode at once, so later CreateGame calls use it.
        /// An unmatched mode leaves key empty: no item is shifted, and the text lookups use
        /// "_title" and "_description".
        /// </summary>
        private void SetGameMode(GameMode mode)
        {
            BowlingShell.Mode = mode;
            string key = "";
            switch (mode)
            {
                case GameMode.Bowling: key = "bowl"; break;
                case GameMode.Challenge: key = "challenge"; break;
                case GameMode.Shuffleboard: key = "shuffle"; break;
                case GameMode.Shuffleboard_2P: key = "shuffle_2P"; break;
                case GameMode.Editor: key = "editor"; break;
            }
            
            MenuItem item = Items["menu_items"];
            for (int i = 0; i < item.children.Count; ++i)
            {
                MenuItem a = item.children[i];
                // The selected item is pulled left of its placement and every other item goes back
                // to it, so with placement_x 240 the chosen entry sits at 190.
                a.x = a.name.Equals(key) ? (short)(a.placement_x - 50) : (short)a.placement_x;
            }

            MenuItem modeHeader = Items["selected_mode"];
            modeHeader.children["title"].text = BowlingShell.Text[key + "_title"];
            modeHeader.children["title"].Measure();
            string description = BowlingShell.Text[key + "_description"];
            // Each Substitute call fills the next '%' in the description, so the three thresholds
            // appear in one, two, three star order.
            if (mode == GameMode.Challenge)
            {
                description = BowlingShell.Substitute(description, BowlingShell.GetParameterAsString("one_star_threshold"));
                description = BowlingShell.Substitute(description, BowlingShell.GetParameterAsString("two_star_threshold"));
                description = BowlingShell.Substitute(description, BowlingShell.GetParameterAsString("three_star_threshold"));
            }
            modeHeader.children["description"].children[0].text = description;
            modeHeader.children["description"].Prepare();
            modeHeader.Show(0);
        }

        public override bool HandleAction(MenuItem item, string action)
        {
            // The base handler always runs first; the actions handled here return true whatever it
            // returned, and any other action returns the base result.
            bool ret = base.HandleAction(item, action);
            switch (action)
            {
                case "start_game":
                    switch (BowlingShell.Mode)
                    {
                        case GameMode.Editor: parent.set("filelist"); break;
                        case GameMode.Challenge: parent.set("level_select"); break;
                        default: parent.set("loading"); break;
                    }
                    return true;
                case "bowl":
                    SetGameMode(GameMode.Bowling);
                    return true;
                case "shuffle":
                    SetGameMode(GameMode.Shuffleboard);
                    return true;
                case "challenge":
                    SetGameMode(GameMode.Challenge);
                    return true;
                case "shuffle_2P":
                    SetGameMode(GameMode.Shuffleboard_2P);
                    return true;
                case "editor":
                    SetGameMode(GameMode.Editor);
                    return true;
            }
            return ret;
        }
    }
}
