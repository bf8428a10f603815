/*
 * Drives the main menu screen. Back closes an open popup before quitting, and Initialize sets the
 * continue icons from the saved game's mode. The actions choose between resuming the saved game
 * and clearing it for a new one.
 */
using Noodles.FengShui;
using Noodles.Input;
using Noodles.IO;

using Microsoft.Xna.Framework.GamerServices;

using ShuffleBowling.Game;

namespace ShuffleBowling.Menu
{
	public class MainMenu : BowlingMenu
	{	
		public MainMenu (BowlingMenuSystem parent) : base (parent)
		{
		}
		
		/// <summary>
		/// overwrite_ui is checked before newgame_popup, and each press closes one of them; Back is
		/// always reported as handled.
		/// </summary>
		public override bool HandleBackKey()
		{
			if (Items["overwrite_ui"].visible)
			{
				Hide("overwrite_ui");
				return true;
			}
			if (Items["newgame_popup"].visible)
			{
				Hide("newgame_popup");
				return true;
			}
			
			// otherwise, we want to quit
			BowlingShell.Quit();
			
			return true;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			// update saved game icon
			if (PersistentSettings.GetBool("saved_game"))
			{
				GameMode mode = (GameMode) PersistentSettings.GetInt("saved_game_mode");
				
				// Frame 0 remains for any saved mode not listed below.
				int frame = 0;
				
				switch (mode)
				{
				case GameMode.Bowling:
					frame = 1;
					break;
				case GameMode.Challenge:
					frame = 2;
					break;
				case GameMode.Shuffleboard:
					frame = 3;
					break;
				case GameMode.Shuffleboard_2P:
					frame = 4;
					break;
				}
				
				Items["continue_icon"].frame = frame;
				Items["continue_icon"].initial_frame = frame;
				
				MenuItem playIcon = Items["play_game"].children["icon"];
				playIcon.frame = frame;
				playIcon.initial_frame = frame;
			}
		}
		
		public override bool HandleAction(MenuItem item, string action)
		{
			// The base action runs first; its result is returned only for actions not handled
			// here.
			bool ret=base.HandleAction(item, action);
			
			GameMode mode;
			
			switch (action)
			{
			case "play":
				if (PersistentSettings.GetBool("saved_game"))
				{
					PersistentSettings.GetInt("saved_game_mode");
					Show("newgame_popup");
				}
				else
				{
					parent.set("mode_select");
				}
				return true;
			case "new_game":
				// Clearing the flag and syncing makes LoadingMenu start a fresh game instead of
				// loading the save.
				PersistentSettings.SetBool("saved_game", false);
				PersistentSettings.Syncronize();
				
				Hide("newgame_popup");
				
				parent.set("mode_select");
				return true;
			case "continue_game":
				mode = (GameMode) PersistentSettings.GetInt("saved_game_mode");
				
				// Restoring the saved mode lets LoadingMenu choose LoadState and the matching
				// screen.
				BowlingShell.Mode = mode;
				
				if (mode == GameMode.Challenge)
				{
					parent.set("level_select");
				}
				parent.set("loading");
				
				Hide("newgame_popup");
				return true;
			}
			
			return ret;
		}
	}
}
