/*
 * Handles the options menu: the sound toggle, calibration and preference reset. The sound setting
 * lives under the persistent key "sound" and is mirrored in the value label of btn_sound, which is
 * re-measured after every text change.
 */
using Microsoft.Xna.Framework.Input;
using Noodles;
using Noodles.Game;
using Noodles.Audio;
using Noodles.Collections;
using Noodles.FengShui;
using Noodles.IO;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Menu
{
	public class HelpOptionsMenu : BowlingMenu
	{
		public HelpOptionsMenu( BowlingMenuSystem parent )
			: base( parent )
		{
		}

		public override bool HandleBackKey()
		{
			// Back first closes the reset_ui panel if it is shown and consumes the key.
			if ( Items[ "reset_ui" ].IsShown() )
			{
				Items[ "reset_ui" ].Hide( 0 );
				return true;
			}
			
			return base.HandleBackKey();
		}

		public override void Initialize()
		{
			base.Initialize();

			// While a game exists, calibrate and reset are hidden and their container is
			// re-measured to close the gap.
			if ( BowlingShell.GetGame() != null )
			{
				Items[ "calibrate" ].visible = false;
				Items[ "reset" ].visible = false;
				Items[ "menu_items" ].Measure();
			}

			bool soundEnabled = PersistentSettings.GetBool( "sound" );
			Items[ "btn_sound" ].children[ "value" ].text = soundEnabled ? BowlingShell.Text[ "MENU_ON" ] : BowlingShell.Text[ "MENU_OFF" ];
			Items[ "btn_sound" ].Measure();
		}

		public override bool HandleAction( MenuItem item, string action )
		{
			// The base handler runs first. The sound and calibrate cases return true whatever it
			// returned, and reset returns its result.
			bool handled = base.HandleAction( item, action );
			
			switch ( action )
			{
			case "sound":
				bool soundEnabled = PersistentSettings.GetBool( "sound" );
				soundEnabled = !soundEnabled;
				PersistentSettings.SetBool( "sound", soundEnabled );
				// The toggle is written to storage at once, not left for later.
				PersistentSettings.Syncronize();
				
				if ( !soundEnabled )
				{
					// Turning sound off also stops sounds already playing in categories 0 and 1.
					AudioManager.StopCategorySounds( 0 );
					AudioManager.StopCategorySounds( 1 );
				}

				Items[ "btn_sound" ].children[ "value" ].text = soundEnabled ?
					BowlingShell.Text[ "MENU_ON" ] : BowlingShell.Text[ "MENU_OFF" ];
				Items[ "btn_sound" ].Measure();
				return true;
				
			case "calibrate":
				// Calibration switches to practice mode and opens the loading menu.
				BowlingShell.Mode = GameMode.Practice;
				parent.@set( "loading" );
				return true;
				
			case "reset":
				BowlingShell.ResetPrefs();
				BowlingShell.RefreshEnvironment();
				break;
			}
			
			return handled;
		}
	}

}
