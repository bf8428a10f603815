using System;
using System.Threading;
using System.Xml.Serialization;
using Noodles;
using Noodles.Game;
using Noodles.Collections;
using Noodles.FengShui;
using Noodles.IO;
using Noodles.Input;
using Noodles.Rendering;

using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using ShuffleBowling.Game;

namespace ShuffleBowling.Menu
{
	/// <summary>
	/// Shows while the game is built on a worker thread, then switches to the gameplay or editor
	/// menu.
	/// </summary>
	public class LoadingMenu : BowlingMenu
	{
		Thread m_loadingThread;
		
		public static String ConfigName;
		
		private bool gameCreated = false;

		public LoadingMenu(BowlingMenuSystem parent) : base (parent)
		{
		}
		
		public override void Initialize()
		{
			base.Initialize();
		}
		
		/// <summary>
		/// Runs on the worker thread. A saved game is restored unless the mode is Practice.
		/// Challenge and the other modes only start a fresh round when no save exists; Editor then
		/// loads the chosen file over it.
		/// </summary>
		void LoadGame()
		{
			BaseGame game = BowlingShell.CreateGame();
			
			game.Initialize();
			
			bool hasSavedGame = PersistentSettings.GetBool("saved_game");
			
		
			if (hasSavedGame && BowlingShell.Mode != GameMode.Practice)
			{
				game.LoadState();
			}
			else
			{
				game.NewGame();
			}
			
			// prepare the game for the selected mode
			switch (BowlingShell.Mode)
			{
				case GameMode.Editor:
					if (EditorMenu.FileName != null)
					{
						game.LoadConfigFromPersistentStorage("Editor/" + EditorMenu.FileName);
					}
					break;
				
				case GameMode.Challenge:
					// start a new game if there is no saved game
					if (hasSavedGame == false)
					{
						game.LoadConfig(ConfigName);
						game.StartNewGame();
					}
					break;
				
				default:
					// start a new game if there is no saved game; practice never takes up the save
					if (hasSavedGame == false || BowlingShell.Mode == GameMode.Practice)
					{
						game.StartNewGame();
					}
					break;
			}
			
			// it's ready to be updated and rendered
			game.IsReady = true;
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// The thread is started only once, on the first active frame.
			if (state == MenuState.Active && gameCreated == false)
			{
				gameCreated = true;
				
				// load the game
				m_loadingThread = new Thread(LoadGame);
				m_loadingThread.Start();
			}
			
			// wait for the game to be ready for display
			if (m_loadingThread != null && m_loadingThread.Join(100))
			{
				m_loadingThread = null;
				
				switch (BowlingShell.Mode)
				{
				case GameMode.Editor:
					parent.set("editor");
					break;
				case GameMode.Challenge:
					parent.set("game");
					break;
				default:
					parent.set("game");
					break;
				}
				
				// Removed from the history so Back from the game does not return to the loading
				// screen.
				parent.previousMenus.Remove(this);
			}
		}
		
		public override void DrawMenuItem(Graphics graphics, MenuItem item,
			float x, float y, float alpha, float scale, float rotation)
		{
			base.DrawMenuItem(graphics, item, x, y, alpha, scale, rotation);
		}
		
		
	}
}
