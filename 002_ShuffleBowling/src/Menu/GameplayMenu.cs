/*
 * Drives the in-game HUD for whichever game BowlingShell holds. Initialize attaches handlers to
 * the game's events and shows the widgets for the current mode, and Finished detaches them again.
 * Update counts down the exciter and scoreboard timers, moves the free camera from slider and
 * canvas drags, toggles the aiming arrows and refreshes the score widgets. Back, quit and practice
 * exit set _destroyGame, and Finished reads it to decide whether the game is torn down. The
 * refresh helpers rewrite text only when a shown value differs, and the puck counter is cached in
 * m_numPucks.
 */
using Noodles;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.IO;
using Noodles.Input;
using Noodles.N3D;
using Noodles.Rendering;
using System.Text;


namespace ShuffleBowling.Menu
{
	public class GameplayMenu : BowlingMenu
	{
		/// <summary>
		/// Pixels of the power bar that stay filled even at zero power.
		/// </summary>
		public const int POWERBAR_MARGIN = 6;
		/// <summary>
		/// Flick-scale calibration moves in steps of 10 between 50 and 150.
		/// </summary>
		public const int FLICK_INCREMENT_AMT = 10;
		public const int MAX_FLICK_SCALE = 150;
		public const int MIN_FLICK_SCALE = 50;
		
		private Game.BaseGame _game;
		private MenuItem m_fullScoreboardItem;
		private MenuItem m_miniScoreboardItem;
		private MenuItem shuffleItem;
		private MenuItem m_puzzleHud;
		private TouchDevice touchInput;
		private int m_numPucks;
		/// <summary>
		/// Seconds left before the exciter banner hides; a value set to 0 hides it on the next
		/// unpaused update.
		/// </summary>
		private float m_exciterTimer;
		/// <summary>
		/// Seconds the full bowling scoreboard stays up after scoring; ticks only while the game is
		/// unpaused.
		/// </summary>
		private float m_scoreboardTimer;
		private bool _destroyGame;
		
		public GameplayMenu(BowlingMenuSystem parent)
			: base(parent)
		{
			this._game = BowlingShell.GetGame();
		}
		
		/// <summary>
		/// Caches item lookups that Initialize and the refresh helpers use, so this must run before
		/// them.
		/// </summary>
		public override void HasLoaded()
		{
			base.HasLoaded();
			
			m_fullScoreboardItem = Items["full_scoreboard"];
			m_miniScoreboardItem = Items["mini_scoreboard"];
			shuffleItem = Items["shuffleboard"];
			m_puzzleHud = Items["puzzle"];
			touchInput = InputManager.GetTouchInput();
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			_game.GameFinished += new Game.BaseGame.GameEvent(Game_GameFinished);
			_game.GameReset += new Game.BaseGame.GameEvent(Game_PuckAiming);
			_game.PuckFlicked += new Game.BaseGame.PuckFlickedEvent(Game_PuckFlicked);
			_game.GameStateChanged += new Game.BaseGame.GameStateChangedEvent(Game_GameStateChanged);
			_game.GamePaused += new Game.BaseGame.GameEvent(Game_Paused);
			_game.GameUnpaused += new Game.BaseGame.GameEvent(Game_Unpaused);
			
			// Replays the current state as a transition from None, so a menu opened mid-game shows
			// the right panels.
			Game_GameStateChanged(Game.GameState.None, _game.State);
			// −1 never equals a puck count, so the first RefreshPucksDisplay always redraws.
			m_numPucks = -1;
			
			switch (BowlingShell.Mode)
			{
				case Game.GameMode.Practice:
					Items["calibrate-ui"].visible = true;
					RefreshPractice();
					break;
				case Game.GameMode.Editor:
					Items["camera-ui"].visible = true;
					Items["marquee"].visible = true;
					m_puzzleHud.visible = true;
					_game.PlayerScore += new Game.BaseGame.PlayerScoreEvent(Game_UserScore);
					break;
				case Game.GameMode.Challenge:
					Items["camera-ui"].visible = true;
					m_puzzleHud.visible = true;
					_game.PlayerScore += new Game.BaseGame.PlayerScoreEvent(Game_UserScore);
					break;
				case Game.GameMode.Bowling:
					m_miniScoreboardItem.visible = true;
					m_fullScoreboardItem.scroll_x = 0;
					
					var bowling = (Game.BowlingGame)_game;
					bowling.DisplayExciter += new Game.BowlingGame.DisplayExciterEvent(Game_DisplayExciter);
					for (int i = 0; i < Game.BowlingGame.NUM_FRAMES; i++)
					{
						// Frame labels are 1-based, so frame0 shows "1".
						m_fullScoreboardItem.children["frame" + i].children["num"].text = (i + 1).ToString();
					}
					
					RefreshScoreboard();
					break;
				case Game.GameMode.Shuffleboard:
					shuffleItem.visible = true;
					_game.PlayerScore += new Game.BaseGame.PlayerScoreEvent(Game_UserScore);
					break;
				case Game.GameMode.Shuffleboard_2P:
					Items["passnplay"].visible = true;
					_game.PlayerScore += new Game.BaseGame.PlayerScoreEvent(Game_UserScore);
					break;
			}
			
			if (_game.IsPaused() && _game.Mode != Game.GameMode.Editor)
			{
				Items["pause-ui"].Show();
			}
		}
		
		public override void Finished()
		{
			// Every handler Initialize attached is detached, since the game may outlive this menu.
			_game.GameFinished -= new Game.BaseGame.GameEvent(Game_GameFinished);
			_game.GameReset -= new Game.BaseGame.GameEvent(Game_PuckAiming);
			_game.PuckFlicked -= new Game.BaseGame.PuckFlickedEvent(Game_PuckFlicked);
			_game.GamePaused -= new Game.BaseGame.GameEvent(Game_Paused);
			_game.GameUnpaused -= new Game.BaseGame.GameEvent(Game_Unpaused);
			// Also detaches PlayerScore in modes that never attached it; removing a delegate that
			// isn't subscribed leaves a C# event unchanged.
			_game.PlayerScore -= new Game.BaseGame.PlayerScoreEvent(Game_UserScore);
			_game.GameStateChanged -= new Game.BaseGame.GameStateChangedEvent(Game_GameStateChanged);
			
			Items["score"].visible = false;
			
			var mode = _game.Mode;
			
			if (mode == Game.GameMode.Bowling)
			{
				var bowling = (Game.BowlingGame)_game;
				bowling.DisplayExciter -= new Game.BowlingGame.DisplayExciterEvent(Game_DisplayExciter);
			}
			
			// Only the Practice exit and "quit" set this; other exits leave the game alive.
			if (_destroyGame)
			{
				BowlingShell.DestroyGame();
			}
			
			base.Finished();
		}
		
		/// <summary>
		/// Always returns true, so the back key never reaches the menu system's default handling
		/// outside this method's own calls.
		/// </summary>
		public override bool HandleBackKey()
		{
			switch (BowlingShell.Mode)
			{
				case Game.GameMode.Editor:
					parent.back();
					return true;
				case Game.GameMode.Practice:
					// Back acts only when the pause panel is idle with no open sub-panel. In
					// practice it unpauses, or else leaves the menu and destroys the game.
					if (Items["pause-ui"].state == MenuItemState.Normal && !Items["pause-ui"].hasActiveChildren)
					{
						if (_game.IsPaused())
						{
							_game.Unpause();
						}
						else
						{
							_destroyGame = true;
							parent.back();
						}
					}
					return true;
				default:
					// Other modes toggle pause, closing the reset panel before pausing so the two
					// panels don't overlap.
					if (Items["pause-ui"].state == MenuItemState.Normal && !Items["pause-ui"].hasActiveChildren)
					{
						if (_game.IsPaused())
						{
							_game.Unpause();
						}
						else
						{
							if (Items["reset-ui"].IsShown())
							{
								Items["reset-ui"].Hide();
							}
							_game.Pause();
						}
					}
					return true;
			}
		}
		
		public override bool HandleTouch(GameTime gameTime, TouchLocation touch)
		{
			// Menu items get the touch first; only touches they don't claim reach the game's
			// input.
			if (base.HandleTouch(gameTime, touch) == true)
			{
				return true;
			}
		    
			_game.HandleInput(gameTime);
			
			return true;
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			float seconds = gameTime.ElapsedGameTime() / 1000.0f;
			
			TouchCollection touches = touchInput.GetState();
			
			// Both countdowns freeze while paused. Once a timer is below zero it stops ticking
			// until a handler sets it again.
			if (m_exciterTimer >= 0 && !_game.IsPaused())
			{
				m_exciterTimer -= seconds;
				if (m_exciterTimer <= 0 && Items["exciter"].visible && !Items["exciter"].isHidden)
				{
					Items["exciter"].Hide();
				}
			}
			if (m_scoreboardTimer >= 0 && !_game.IsPaused())
			{
				m_scoreboardTimer -= seconds;
				if (m_scoreboardTimer <= 0 && Items["full_scoreboard"].visible && !Items["full_scoreboard"].isHidden)
				{
					Items["full_scoreboard"].Hide();
				}
			}
			
			// Flick input is off while the free-camera UI is up, so drags move the camera instead.
			_game.Enabled = !Items["slider_ui"].visible;
			
			// Slider
			if (Items["slider_ui"].visible)
			{
				int sliderHeight = Items["slider"].parent.getHeight();
			    // near is 5.8 units in front of the table front, and far is the Z span from there
			    // to the table back; the camera target's Z maps onto 0..1 over that span.
			    float near = _game.TableFrontZ - 5.8f;
			    float far = Math.Abs(_game.TableBackZ - near);
			    
			    if (Items["slider"].hasFocus && touches.Count() > 0)
			    {
			        var touch = touches.Get(0);
			        // The press frame is skipped, so only movement after the first contact counts.
			        if (touch.State != TouchState.Pressed)
			        {
				        var amt = (near - _game.CurrentCamera.Target.Z) / far;
				        var delta = (touch.Y - touch.PreviousY) / sliderHeight;
				        
				        // Worked example: near 10, far 20, target Z 0 gives amt 0.5. Dragging up
				        // by a tenth of the slider (delta −0.1) gives 0.6, so Z becomes −2.
				        amt = Math.Clamp(amt - delta, 0, 1);
				        
				        var z = _game.CurrentCamera.Target.Z;
				        _game.CurrentCamera.Target.Z = (far * amt * -1 + near);
				        // The position shifts by the same dz as the target, so the camera pans
				        // along Z without changing its viewing angle.
				        var dz = _game.CurrentCamera.Target.Z - z;
				        _game.CurrentCamera.Position.Z += dz;
			        }
			    }
			    
			    var dy = (near - _game.CurrentCamera.Target.Z) / far;
			    // amt 0 puts the knob at the bottom (y = sliderHeight) and amt 1 at the top (y =
			    // 0).
			    Items["slider"].y = sliderHeight - (int)(sliderHeight * dy);
			    
				// Canvas
			    if (Items["canvas"].hasFocus && touches.Count() > 0)
			    {
			        var touch = touches.Get(0);
			        if (touch.State != TouchState.Pressed)
			        {
				        // Each pixel of horizontal drag becomes 0.0025 rad of orbit, kept between
				        // 45° and 135°.
				        var drag = (touch.X - touch.PreviousX) * 0.25f;
			        	_game.CurrentCamera.RevolveAroundYAxis(drag * 0.01f, Math.ToRadians(45), Math.ToRadians(135));
			        }
			    }
			}
			
			// Aiming
			var showArrows = _game.IsAiming() && !Items["slider_ui"].visible;
			// Show and Hide run only on a change of aiming state, not every frame. The puck
			// counter follows the arrows only in the shuffleboard-style modes.
			if (showArrows && !Items["arrows"].IsShown())
			{
				Items["arrows"].Show();
				switch (_game.Mode)
				{
					case Game.GameMode.Shuffleboard:
					case Game.GameMode.Shuffleboard_2P:
					case Game.GameMode.Editor:
					case Game.GameMode.Challenge:
						Items["pucks"].Show();
						break;
				}
			}
			else if (!showArrows && Items["arrows"].IsShown())
			{
				Items["arrows"].Hide();
				switch (_game.Mode)
				{
					case Game.GameMode.Shuffleboard:
					case Game.GameMode.Shuffleboard_2P:
					case Game.GameMode.Editor:
					case Game.GameMode.Challenge:
						Items["pucks"].Hide();
						break;
				}
			}
			
			// General
			RefreshGame();
		}
		
		void Game_GameStateChanged(Game.GameState previousState, Game.GameState newState)
		{
			// Cleanup for the state being left runs before setup for the new one.
			switch (previousState)
			{
				case Game.GameState.Ready:
					Items["ready-ui"].Hide();
					break;
				case Game.GameState.Scoring:
					if (_game.Mode == Game.GameMode.Bowling)
					{
						// Zeroing the timer stops it ticking, and the full scoreboard is swapped
						// back for the mini one.
						m_scoreboardTimer = 0;
						Items["full_scoreboard"].visible = false;
						Show("mini_scoreboard");
					}
					
					if (Items["score"].IsShown())
					{
						Items["score"].Hide();
					}
					break;
			}
			
			switch (newState)
			{
				case Game.GameState.Ready:
					// The Ready state is handled as a pass-and-play game, and its zero-based
					// Player is shown as 1-based.
					Game.PassAndPlayGame passnplay = (Game.PassAndPlayGame)_game;
					Items["ready-ui"].children["player"].text = BowlingShell.Text["PLAYER"] + " " + (passnplay.Player + 1);
					Items["ready-ui"].children["player"].Measure();
					Items["ready-ui"].Show();
					break;
				case Game.GameState.Aiming:
					switch (_game.Mode)
					{
						case Game.GameMode.Bowling:
							m_exciterTimer = 0.0f;
							break;
						case Game.GameMode.Shuffleboard:
							var pucks = ((Game.ShuffleGame)_game).Pucks.Count();
							
							RefreshPucksDisplay(pucks);
							break;
						case Game.GameMode.Shuffleboard_2P:
							var passnplay2 = (Game.PassAndPlayGame)_game;
							int p1 = 0;
							// Counts only the pucks belonging to the player whose turn it is.
							for (int i = 0; i < passnplay2.Pucks.Count(); i++)
							{
								if (passnplay2.Pucks[i].PlayerId == passnplay2.Player)
								{
									p1++;
								}
							}
							
							RefreshPucksDisplay(p1);
							break;
						case Game.GameMode.Editor:
						case Game.GameMode.Challenge:
							if (!Items["btn_reset"].visible)
							{
								Items["btn_reset"].Show();
							}
							
							var count = ((Game.ShuffleGame)_game).Pucks.Count();
							RefreshPucksDisplay(count);
							break;
					}
					break;
				case Game.GameState.Scoring:
					m_exciterTimer = 0.0f;
					
					switch (_game.Mode)
					{
						case Game.GameMode.Bowling:
							Show("full_scoreboard");
							Hide("mini_scoreboard");
							
							// The full scoreboard stays up for 4 − 0.75 = 3.25 seconds of unpaused
							// time.
							float delay = 0.75f;
							
							m_scoreboardTimer = 4f - delay;
							break;
						case Game.GameMode.Editor:
						case Game.GameMode.Challenge:
							Items["btn_reset"].Hide();
							break;
					}
					break;
			}
		}
		
		void Game_DisplayExciter(string key)
		{
			bool showExciter = true;
			
			// Keys other than spare, strike and turkey show no banner.
			switch (key)
			{
				case "spare":
					Items["exciter"].children["text"].text = BowlingShell.Text["BOWL_SPARE"];
					break;
				case "strike":
					Items["exciter"].children["text"].text = BowlingShell.Text["BOWL_STRIKE"];
					break;
				case "turkey":
					Items["exciter"].children["text"].text = BowlingShell.Text["BOWL_TURKEY"];
					break;
				default:
					showExciter = false;
					break;
			}
			
			if (showExciter)
			{
				Items["exciter"].Show(800);
				m_exciterTimer = 3f;
			}
		}
		
		void Game_GameFinished()
		{
			parent.set("results");
		}
		
		void Game_PuckAiming()
		{
			switch (BowlingShell.Mode)
			{
				case Game.GameMode.Editor:
				case Game.GameMode.Challenge:
					Items["camera-ui"].Show();
					break;
			}
		}
		
		void Game_PuckFlicked(float percentPower)
		{
			Items["camera-ui"].Hide();
			
			// Worked example: a bar 106 pixels high gives max 100, so a 50% flick stores 6 + 50 =
			// 56, the filled height that DrawMenuItem draws.
			var velocityItem = (BowlingMenuItem)Items["velocity"];
			var max = velocityItem.getHeight() - POWERBAR_MARGIN;
			velocityItem.IntValue = POWERBAR_MARGIN + (int)(max * percentPower / 100.0f); 

			velocityItem.Show();
			velocityItem.Hide(2500);
		}
		
		/// <summary>
		/// Only the scored value is shown; playerId isn't used.
		/// </summary>
		void Game_UserScore(int playerId, int value)
		{
			var scoreItem = Items["score"];
			scoreItem.children["value"].text = value.ToString();
			scoreItem.children["value"].Measure();
			
			scoreItem.Show(250);
			scoreItem.Hide(1200);
		}
		
		void Game_Paused()
		{
			if (_game.Mode != Game.GameMode.Editor &&
			    !Items["pause-ui"].IsShown())
			{
				Items["pause-ui"].Show();
			}
		}
		
		void Game_Unpaused()
		{
			// Widget state is rebuilt on unpause, including the pass-and-play turn prompt when the
			// game is waiting in Ready.
			switch (_game.Mode)
			{
				case Game.GameMode.Shuffleboard:
				case Game.GameMode.Editor:
				case Game.GameMode.Challenge:
					var pucks = ((Game.ShuffleGame)_game).Pucks.Count();
					RefreshPucksDisplay(pucks);
					break;
				
				case Game.GameMode.Shuffleboard_2P:
					if (_game.State == Game.GameState.Ready)
					{
						var passnplay = (Game.PassAndPlayGame)_game;
						Items["ready-ui"].children["player"].text = BowlingShell.Text["PLAYER"] + " " + (passnplay.Player + 1);
						Items["ready-ui"].children["player"].Measure();
						Items["ready-ui"].Show();
					}
					
					var passnplay2 = (Game.PassAndPlayGame)_game;
					int p1 = 0;
					for (int i = 0; i < passnplay2.Pucks.Count(); i++)
					{
						if (passnplay2.Pucks[i].PlayerId == passnplay2.Player)
						{
							p1++;
						}
					}
					
					RefreshPucksDisplay(p1);
					break;
			}
			
			if (Items["pause-ui"].IsShown())
			{
				Items["pause-ui"].Hide();
			}
		}
		
		public override bool HandleAction(MenuItem item, string action)
		{
			// The base result is returned whether or not an action below matched.
			var handled = base.HandleAction(item, action);
			
			switch (action)
			{
				case "calibrate_up":
				{
					var amt = PersistentSettings.GetInt("flick_scale");
					// Worked example: 145 + 10 is clamped to 150. The value is saved straight away
					// and the practice label redrawn.
					amt = Math.Min(amt + FLICK_INCREMENT_AMT, MAX_FLICK_SCALE);
					PersistentSettings.SetInt32("flick_scale", amt);
					PersistentSettings.Syncronize();
					
					RefreshPractice();
				}
					break;
				case "calibrate_down":
				{
					var amt = PersistentSettings.GetInt("flick_scale");
					amt = Math.Max(amt - FLICK_INCREMENT_AMT, MIN_FLICK_SCALE);
					PersistentSettings.SetInt32("flick_scale", amt);
					PersistentSettings.Syncronize();
					
					RefreshPractice();
				}
					break;
				// Switches to the free camera and swaps the camera button for play; "play" undoes
				// this and resets the camera.
				case "camera":
					_game.SetFreeCamera();
					Show("slider_ui");
					Items["canvas"].enabled = true;
					Show("btn_play");
					Hide("btn_camera");
					break;
				case "play":
					Hide("slider_ui");
					Items["canvas"].enabled = false;
					Hide("btn_play");
					Show("btn_camera");
					_game.ResetCamera();
					break;
				case "resume":
					_game.Unpause();
					break;
				case "reset":
					// The score is cleared before the game resets.
					_game.ResetScore();
					_game.Reset(true);
					Hide("reset-ui");
					break;
				case "quit":
					_destroyGame = true;
					
					parent.back("mainmenu");
					break;
			}
			
			return handled;
		}
		
		public void RefreshGame()
		{
			switch (BowlingShell.Mode)
			{
				case Game.GameMode.Editor:
				case Game.GameMode.Challenge:
					var puzzleScore = (BowlingMenuItem)m_puzzleHud.children["score"];
					// Text is rewritten and re-laid out only when the shown value differs from the
					// game's, which keeps per-frame refreshes cheap.
					if (puzzleScore.IntValue != _game.Score)
					{
						puzzleScore.text = _game.Score.ToString();
						puzzleScore.Prepare();
					}
					break;
				case Game.GameMode.Shuffleboard:
					RefreshShufflescore();
					break;
				case Game.GameMode.Shuffleboard_2P:
					RefreshPassAndPlay();
					break;
				case Game.GameMode.Bowling:
					RefreshScoreboard();
					break;
			}
		}
		
		void RefreshPucksDisplay(int numUsedPucks)
		{
			// Worked example: 2 used pucks set icons 0 and 1 to frame 1 and icons 2 and 3 to frame
			// 0. An unchanged count skips the work.
			if (numUsedPucks != m_numPucks)
			{
				m_numPucks = numUsedPucks;
				
				var puckItem = Items["pucks"];
				for (int i = 0; i < 4; i++)
				{
					puckItem.children[i].initial_frame = numUsedPucks > i ? 1 : 0;
					puckItem.children[i].frame = puckItem.children[i].initial_frame;
				}
			}
		}
		
		void RefreshShufflescore()
		{
			if (shuffleItem.visible)
			{
				var game = (Game.ShuffleGame)_game;
				bool refresh = false;
				
				var roundNumber = (BowlingMenuItem)shuffleItem.children["round"];
				if (roundNumber.IntValue != game.Round)
				{
					roundNumber.text = game.Round.ToString();
					refresh = true;
				}
				
				var scoreNumber = (BowlingMenuItem)shuffleItem.children["score"];
				if (scoreNumber.IntValue != game.Score)
				{
					scoreNumber.text = game.Score.ToString();
					refresh = true;
				}
				
				// Prepare runs at most once, even when both round and score changed.
				if (refresh)
				{
					shuffleItem.Prepare();
				}
			}
		}
		
		void RefreshScoreboard()
		{
			if (m_miniScoreboardItem.visible)
			{
				Game.BowlingGame game = (Game.BowlingGame)_game;
				
				// Slots 1 and 2 start hidden, and only the slot chosen below is shown again.
				m_miniScoreboardItem.children[1].visible = false;
				m_miniScoreboardItem.children[2].visible = false;
				
				Game.BowlingFrame current = game.CurrentFrame;
				Game.BowlingFrame previous = current.PreviousFrame;
				
				MenuItem displayFrame;
				
				// On the first frame, slot 0 shows the current frame and slot 1 the next one,
				// Frames[1].
				if (previous == null)
				{
					RefreshFrame(game.CurrentFrame, m_miniScoreboardItem.children[0]);
					current = game.Frames[1];
					displayFrame = m_miniScoreboardItem.children[1];
				}
				else if (game.CurrentFrame.Balls.Length > 2)
				{
					displayFrame = m_miniScoreboardItem.children[2];
				}
				else
				{
					displayFrame = m_miniScoreboardItem.children[1];
				}
				
				if (previous != null)
				{
					RefreshFrame(previous, m_miniScoreboardItem.children[0]);
				}
				
				displayFrame.visible = true;
				RefreshFrame(current, displayFrame);
			}
			
			if (m_fullScoreboardItem.visible)
			{
				Game.BowlingGame game = (Game.BowlingGame)_game;
				
				// The full board redraws every frame into its "frame"+i child on each call.
				for (int i = 0; i < game.Frames.Count(); i++)
				{
					RefreshFrame(game.Frames[i], m_fullScoreboardItem.children["frame" + i]);
				}
			}
		}
		
		void RefreshPassAndPlay()
		{
			var passnplayItem = Items["passnplay"];
			
			if (passnplayItem.visible)
			{
				var game = (Game.PassAndPlayGame)_game;
				
				// Marks the player whose turn it is and updates any score that changed.
				for (int i = 0; i < Game.PassAndPlayGame.NUM_PLAYERS; i++)
				{
					var playerItem = passnplayItem.children[i];
					
					(playerItem.children["active"]).visible = (game.Player == i);
					
					var score = game.GetPlayerScore(i);
					var scoreItem = (BowlingMenuItem)playerItem.children["score"];
					if (scoreItem.IntValue != score)
					{
						scoreItem.SetTextValue(score);
					}
				}
			}
		}
		
		/// <summary>
		/// Lazily built names "ball_1" to "ball_10", shared by every RefreshFrame call so no
		/// strings are built per frame.
		/// </summary>
		string[] balls;
		
		void RefreshFrame(Game.BowlingFrame frame, MenuItem item)
		{
			if (balls == null)
			{
				balls = new string[10];
				
			    StringBuilder sb = new StringBuilder();
			    for (int x = 0; x < balls.Length; x++)
			    {
			        sb.Clear();
			        sb.Append("ball_");
			        sb.Append(x + 1);
			        balls[x] = sb.ToString();
			    }
			}
			
			// A negative Total, from this frame or an earlier one still waiting, leaves the total
			// blank.
			if (frame.Total >= 0)
			{
				((BowlingMenuItem)item.children["total"]).SetTextValue(frame.Total);
			}
			else
			{
				item.children["total"].text = "";
			}
			((BowlingMenuItem)item.children["num"]).SetTextValue(frame.Index + 1);
			
			// A 10 shows "X", a negative ball shows blank, and any other value shows as a number.
			for (int j = 0; j < frame.Balls.Length; j++)
			{
				int ball = frame.Balls[j];
				var ballItem = (BowlingMenuItem)item.children[balls[j]];
				
				// For a third ball after a first-ball strike and a second ball that is not, a frame
				// total of exactly 20 shows "/" instead of a number.
				bool divider = (frame.Balls[0] == 10 && frame.Balls[1] != 10 && frame.FrameTotal == 20 && j == 2);
				
				if (divider)
				{
					ballItem.text = "/";
				}
				else if (ball == 10)
				{
					ballItem.text = "X";
				}
				else if (ball >= 0)
				{
					ballItem.SetTextValue(ball);
				}
				else
				{
					ballItem.text = "";
				}
			}
			
			// A spare overwrites the second ball's number with "/".
			if (frame.IsSpare)
			{
				item.children["ball_2"].text = "/";
			}
			
			item.Prepare();
		}
		
		private void RefreshPractice()
		{
			// Worked example: scale 50 shows 100%, 100 shows 50% and 150 shows 0%, so a larger
			// scale reads as a lower percent.
			int flickScale = PersistentSettings.GetInt("flick_scale");
			
			// Convert flick scale to percent
			float percent = (flickScale - MIN_FLICK_SCALE) / 100.0f;
			
			// Invert only for display purposes
			percent = 100.0f - percent * 100.0f;
			
			Items["calibrate-ui"].children["value"].text = string.Format("{0:0}%", percent);
			Items["calibrate-ui"].children["value"].Measure();
		}
		
		public override void DrawMenuItem(Graphics graphics, MenuItem item, float x, float y, float alpha, float scale, float rotation)
		{
			base.DrawMenuItem(graphics, item, x, y, alpha, scale, rotation);
			
			// Draws the power bar's fill. The clip keeps only the bottom IntValue pixels, and the
			// image is shifted up by max so it stays aligned with the item's top. Nothing is drawn
			// when the clip is empty.
			if (item.name.Equals("velocity"))
			{
				var intValue = ((BowlingMenuItem)item).IntValue;
				var max = item.getHeight() - intValue;
				
				var clip = graphics.GetClip();
				var vertClip = Rectangle.Intersect(clip, new Rectangle(x, y + max, item.getWidth(), intValue));
							
				if (vertClip.Height > 0)
				{
					graphics.SetClip(vertClip);
					graphics.DrawPackedImage(item.pack, 0, -max, 1, (int)TransformType.None, new Color(item.color, alpha), 0, 0, 0, 1, 1);
					graphics.SetClip(clip);
				}
			}
		}
		
		public override void RenderScrollbar(Graphics graphics, MenuItem item, float offset_x, float offset_y, int alpha)
		{
			// The item named "scoreboard" never gets a scrollbar.
			if (item.name.Equals("scoreboard"))
			{
				return;
			}
			
			base.RenderScrollbar(graphics, item, offset_x, offset_y, alpha);
		}
	}
}
