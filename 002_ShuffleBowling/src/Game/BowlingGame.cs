/*
 * Runs a ten-frame bowling game on top of BaseGame, in which a flicked puck knocks over pins and
 * the result is scored into a linked chain of BowlingFrame objects. A state machine drives a shot.
 * A flick sets PhysicsSimulation. OnUpdate then counts pins once everything has stopped and a
 * timeout has run out, and moves to Replay when no pin stands, to Scoring when the frame is
 * complete, or back to Aiming. OnStateChanged reacts to each new state by resetting the table,
 * advancing frames and saving. Pins stay kinematic until the puck crosses the foul line, and the
 * physics step size changes between phases of a shot.
 */
using System.Xml.Serialization;
using Noodles;
using Noodles.Collections;
using Noodles.IO;

using Noodles.N3D;
using Noodles.Game;
using Noodles.Input;
using Noodles.Audio;

using ShuffleBowling.Game.Props;
using ShuffleBowling.Game;

namespace ShuffleBowling.Game
{
	public class BowlingGame : BaseGame
	{
		/// <summary>
		/// Receives the key "spare", "strike" or "turkey" raised by OnFrameUpdated.
		/// </summary>
		public delegate void DisplayExciterEvent(string key);
		
		public const string Name = "bowl";
		public const int NUM_FRAMES = 10; 
		/// <summary>
		/// Seconds: the Scoring state counts it down with dt, which is milliseconds divided by
		/// 1000, and a tap cuts it short.
		/// </summary>
		public const float SCORE_DISPLAY_TIME = 4f;
		
		//Game Lists
		public BowlingFrame CurrentFrame { get; protected set; }
		public List<BowlingFrame> Frames { get; protected set; }
		public List<Pin> Pins{ get; protected set; }
		/// <summary>
		/// Number of replay playbacks still to run. It is set to 2 for a strike frame and 1
		/// otherwise, whenever a shot leaves no pin up.
		/// </summary>
		private int m_numReplays = 0;

		//Game Statistics
		private int m_pinsUp = 0;
		/// <summary>
		/// Counts only pins still enabled when a shot settles, so pins felled by an earlier ball of
		/// the frame, which were disabled then, are not counted again.
		/// </summary>
		private int m_pinsKnockedDown = 0;
		
		//Shot statistics
		private long m_pinActionTimeout = 0;
		/// <summary>
		/// Both values are milliseconds, decremented by ElapsedGameTime. A value of 1 makes the
		/// camera attach to the puck on the first update after the flick.
		/// </summary>
		private long m_cameraAttachTime = 0;
		

		private float m_scoringTimer = 0;
		
		/// <summary>
		/// False while the pins are frozen before the puck reaches the foul line. HandleInput also
		/// uses it to choose between skipping the shot and fast-forwarding it.
		/// </summary>
		private bool m_pinsAreActive = false;
		/// <summary>
		/// Makes the time-step change on the first pin hit happen once per shot; Reset clears it.
		/// </summary>
		private bool m_firstContact = false;

		public Replay replay{ get; protected set; }
		/// <summary>
		/// Pool of camera locators drawn without replacement by SetReplayCamera.
		/// </summary>
		private List<Matrix> replayCameras = new List<Matrix>();

		private int m_nextPinSound = 0;
		private SoundObject[] m_pinSounds;
		public event DisplayExciterEvent DisplayExciter;

		public BowlingGame(BowlingShell shell)
		:
		base(shell)
		{
			this.Mode = GameMode.Bowling;
			this.State = GameState.Aiming;
		}

		/// <summary>
		/// Builds per-game audio, decals, physics settings, the puck, an empty Pins list, the frame
		/// chain and the replay recorder.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			
			//Audio
			m_nextPinSound = 0;
			m_pinSounds = new SoundObject[8];
			for(int i = 0; i < 8; ++i)
			{
				m_pinSounds[i] = AudioManager.CreateSoundObject("Sound/pin_pin", 2);
			}

			//Game
			this.replayCameras = new List<Matrix>();
			Decals = N3DModel.Create("Models/decals_bowling");
			Decals.ReplaceTexture("table_decals", "Models/" + PersistentSettings.GetString("selected_table"));
			
			MaxFlickVelocity = 42f;

			//Adjust the physics space
			Space.TimeStepSettings.TimeStepDuration = 1f/120f;
			Space.TimeStepSettings.MaximumTimeStepsPerFrame = 5;
			SetTableFriction(0.005f, 0.005f);
			
			ActivePuck = CreateNewPuck();

			Pins = new List<Pin>();

			Frames = new List<BowlingFrame>();
			// With NUM_FRAMES = 10 this makes frames 0 to 8 with two balls each, and then
			// AddFrame(3) adds a three-ball tenth frame.
			for(int i = 0; i < NUM_FRAMES-1; ++i)
			{
				AddFrame(2);
			}
			AddFrame(3);
			this.CurrentFrame = this.Frames[0];

			replay = new Replay();
		}
		
		/// <summary>
		/// Requires at least ten pins in Pins, because it reads Pins[0].Height and indexes 0 to 9.
		/// X and Z come from the translation row (M41, M43) of the locators "pin1" to "pin10". Y is
		/// the table surface plus half a pin's height, so each pin's base rests on the table.
		/// </summary>
		private void InitializePins()
		{
			float initialPinY = this.TableSurfaceY + ( Pins[0].Height / 2.0f);
			
			for(int x = 0; x < 10; x++)
			{
				string pinLocatorName = "pin" + (x+1);
				Matrix pinMat = BowlingShell.TableSurface.GetNodeMatrix(pinLocatorName);
				Pins[x].StartingPosition = new Vector3(pinMat.M41, initialPinY, pinMat.M43);
			}
		}
		/// <summary>
		/// Creates ten pins, registers each with the physics space, Pins and Props, then places
		/// them and starts play.
		/// </summary>
		public override void NewGame()
		{
			for(int x = 0; x < 10; x++)
			{
				Pin pin = new Pin("pin", BaseGame.Models["pin"], Vector3.Zero);
				pin.Parent = this;
				pin.AddToSpace(Space);
				Pins.Add(pin);
				this.Props.Add(pin);
			}	
				
			InitializePins();
			OnGameStarted();
		}
		
		/// <summary>
		/// Writes keys such as "frame3_ball1". Dictionary.Add throws if a key is already present,
		/// so the settings passed in must not hold these keys yet.
		/// </summary>
		protected override void OnSaveState(Dictionary<string, string> settings)
		{
			settings.Add("current_frame", this.CurrentFrame.Index.ToString());

			for(int f = 0; f < Frames.Count(); ++f)
			{
				for(int b = 0; b < Frames[f].Balls.Length; ++b)
				{
					int ball = Frames[f].Balls[b];
					settings.Add("frame" + f + "_ball" + b, ball.ToString());
				}
			}
		}
		
		/// <summary>
		/// Every key written by OnSaveState must be present, since the indexer and int.Parse throw
		/// otherwise. Pin counts are not saved but recomputed from the pins as they stand. A pin
		/// that is up but disabled counts as down, so ten pins with seven up and enabled gives 3
		/// knocked down.
		/// </summary>
		protected override void OnLoadState(Dictionary<string, string> settings)
		{
			int currentFrame = int.Parse(settings["current_frame"]);
			this.CurrentFrame = this.Frames[currentFrame];
			for(int f = 0; f < Frames.Count(); ++f)
			{
				for(int b = 0; b < Frames[f].Balls.Length; ++b)
				{
					int ball = int.Parse(settings["frame" + f + "_ball" + b]);
					Frames[f].Balls[b] = ball;
				}
			}

			m_pinsUp = 0;
			m_pinsKnockedDown = 0;
			for(int pi = 0; pi < Pins.Count(); ++pi)
			{
				if(Pins[pi].IsUp() && Pins[pi].Enabled)
				{
					++m_pinsUp;
				}
			}
			m_pinsKnockedDown = Pins.Count() - m_pinsUp;
			OnGameStarted();
		}

        public override void OnPinCollided(Prop prop, Prop other, float force)
        {
            // Sounds play only for forces above 2 and while fewer than 5 sounds are playing.
            if (force > 2f && AudioManager.NumSoundsPlaying() < 5)
            {
                switch (prop.Name)
                {
                    case "puck":
                    case "pin":
                        // Volume scales linearly up to a force of 10. For example, a force of 6
                        // gives 0.6, and any force of 10 or more gives 1. The pitch offset is a
                        // random integer divided by 100.
                        float pinMagnitude = Math.Min(force, 10f) / 10f;
                        float pinPitch = NoodlesSystem.Random(0, 40) / 100f;

                        PlaySound("pin_pin", pinMagnitude, pinPitch);
                        if (++m_nextPinSound >= 8)
                        {
                            m_nextPinSound = 0;
                        }
                        break;
                    case "room_collision":
                    case "table_collision":
                        // Room and table hits need a force above 5 and scale against 30, so a
                        // force of 15 plays at 0.5.
                        if (force > 5f)
                        {
                            float floorMagnitude = Math.Min(force, 30f) / 30f;
                            PlaySound("pin_pin", floorMagnitude);
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// A negative first ball marks a frame with no ball thrown yet, so a full reset happens
        /// only when play resumes at the start of a frame.
        /// </summary>
        private void OnGameStarted()
		{
			Reset((CurrentFrame.Balls[0] < 0) );
		}

		public override bool IsAiming()
		{
			return State == GameState.Aiming && touchInput.GetState().Count() == 0;
		}

		public override bool IsPhysicsSimulating()
		{
			return State == GameState.PhysicsSimulation;
		}

		private bool IsSplit()
		{
			return false;
		}

		/// <summary>
		/// Returns CurrentFrame.Total whatever the player argument is.
		/// </summary>
		public int GetScore(int player)
		{
			return CurrentFrame.Total;
		}

		public override void ResetScore()
		{
			for(int i = 0; i < Frames.Count(); ++i)
			{
				Frames[i].Reset();
			}
			CurrentFrame = Frames[0];
		}

		public override void Clear()
		{
			base.Clear();
			Pins.Clear();
		}

		protected override void OnPropAdded(Prop prop)
		{
			if(prop is Pin)
				Pins.Add(prop as Pin);
		}

        /// <summary>
        /// Links the new frame both ways with the last existing frame. Index equals the frame's
        /// position in Frames, which OnLoadState relies on when it looks up "current_frame".
        /// </summary>
        private BowlingFrame AddFrame(int num_balls)
        {
            BowlingFrame frame = new BowlingFrame(num_balls);

            if (Frames.Count() > 0)
            {
                BowlingFrame previousFrame = Frames[Frames.Count() - 1];
                frame.PreviousFrame = previousFrame;
                previousFrame.NextFrame = frame;
            }

            frame.Index = Frames.Count();
            Frames.Add(frame);
            return frame;
        }
		
		protected override void OnGameFinished()
		{
			int bowlingScore = this.GetScore(0);
			
			// A final score of 175 or more earns an achievement.
			if(bowlingScore >= 175)
				BowlingShell.AwardAchievement("over_175_club");
			
			int strikes = 0;
			int spares = 0;
			for(int f = 0; f < Frames.Count(); ++f)
			{
				if(Frames[f].IsStrike) ++strikes;
				if(Frames[f].IsSpare) ++spares;
			}

			//count turkeys too
			BowlingFrame lastFrame = Frames[Frames.Count()-1];
			// Strikes thrown on the bonus balls of the last frame are counted on top of its
			// IsStrike flag. Only a ball on a fresh rack, after a strike or a spare, is a
			// strike; ten pins after a miss make a spare.
			for(int b = 1; b < lastFrame.Balls.Length; ++b)
			{
				// Example: tenth-frame balls 10, 10, 10 add one strike at b = 1 and one at b = 2.
				// Balls 4, 6, 10 add one at b = 2 only through IsSpare.
				if(lastFrame.Balls[b] == 10 && (lastFrame.Balls[b - 1] == 10 || (b == 2 && lastFrame.IsSpare)))
					++strikes;
			}

			Analytics.BowlingCompleted(bowlingScore, strikes, spares);

			XnaGame.SendToLeaderboard(new LeaderboardItem(BowlingShell.LeaderboardBowling) { Rating = bowlingScore, Score = bowlingScore	 });
		}
		
		protected override void OnPuckFlicked()
		{
			// The 1200 ms countdown only runs while nothing is moving (see OnUpdate), so it acts
			// as a settling period after motion stops.
			m_pinActionTimeout = 1200;
			m_cameraAttachTime = 1;
			NextState = GameState.PhysicsSimulation;
		}
		
		public override void OnPuckCollided(Puck puck, Prop prop, float force)
		{
			base.OnPuckCollided(puck, prop, force);
			
			if (prop is Pin)
			{
				// On the first pin hit of a shot, the physics step becomes 1/90 s with at most 3
				// steps; Reset restores the finer setting.
				if(!m_firstContact)
				{
					m_firstContact = true;
						
					Space.TimeStepSettings.TimeStepDuration = 1f/90f;
					Space.TimeStepSettings.MaximumTimeStepsPerFrame = 3;
				}
			}
		}

        /// <summary>
        /// Called right after a shot is added to the frame. It picks an exciter key and cash award
        /// from the balls thrown so far.
        /// </summary>
        private void OnFrameUpdated()
		{
			// Check to see if we need to zoom in on a spare/strike
			string exciterKey = null;
			int last_shot = 0;
			int num_shots_total = 0;

			// Thrown balls come before the first negative entry. The loop leaves the last ball's
			// pin count and the number of balls thrown.
			for(int i = 0; i < CurrentFrame.Balls.Length; ++i)
			{
				if(CurrentFrame.Balls[i] < 0)
					break;
				last_shot = CurrentFrame.Balls[i];
				++num_shots_total;
			}

			// Catches a third-ball spare in the last frame. For example, 10, 4, 6 has a first-ball
			// strike, a total of 20 and three balls.
			bool bCurFrameMaxed = CurrentFrame.Balls[0] == 10 && CurrentFrame.FrameTotal == 20 && num_shots_total == 3;
			if ((CurrentFrame.IsSpare && num_shots_total == 2) || bCurFrameMaxed)
			{
				exciterKey = "spare";
				AwardCash((int)BowlingShell.GetParameterAsFloat("bowling_cash_spare"));
			}
			else if (last_shot == 10)
			{
				exciterKey = "strike";
				BowlingShell.AwardAchievement("x_marks_the_spot");
				
				int strikes = 1;
				// count consecutive (turkey) strikes
				if(num_shots_total > 0)
				{
					for(int i = num_shots_total - 2; i >= 0; --i)
					{
						if(CurrentFrame.Balls[i] == 10)
						{
							--num_shots_total;
							++strikes;
						}
						else
						{
							num_shots_total = -1;
							break;
						}
					}
				}
				// A value of 1 means every ball from the start of the frame was a strike. Previous
				// strike frames then extend the run, capped at 3. For example, a first-ball strike
				// after two strike frames gives strikes = 3, which is a turkey.
				if(num_shots_total == 1)
				{
					BowlingFrame prevFrame = CurrentFrame.PreviousFrame;
					while(prevFrame != null && strikes < 3 && prevFrame.IsStrike)
					{
						++strikes;
						prevFrame = prevFrame.PreviousFrame;
					}
				}

				switch(strikes)
				{
					case 1:
						AwardCash((int)BowlingShell.GetParameterAsFloat("bowling_cash_strike"));
						break;
					case 2:
						AwardCash((int)BowlingShell.GetParameterAsFloat("bowling_cash_double"));	
						break;
					default:
						AwardCash((int)BowlingShell.GetParameterAsFloat("bowling_cash_turkey"));
						if(strikes == 3)
						{
							exciterKey = "turkey";
							BowlingShell.AwardAchievement("gobble_gobble");
						}
						break;
				}
			}

			if(DisplayExciter != null && exciterKey != null)
				DisplayExciter(exciterKey);
		}

		public void Reset()
		{
			Reset(false);
		}

		/// <summary>
		/// Returns to Aiming. It detaches the camera, restores the 1/160 s step with up to 8 steps
		/// and empties the replay, then calls the base reset. Afterwards it freezes every pin as
		/// kinematic until the puck reaches the foul line again.
		/// </summary>
		public override void Reset(bool resetAll)
		{
			this.PhysicsEnabled = true;
			this.NextState = GameState.Aiming;

			this.CurrentCamera.Detach();
			m_firstContact = false;
			
			Space.TimeStepSettings.TimeStepDuration = 1f/160f;
			Space.TimeStepSettings.MaximumTimeStepsPerFrame = 8;
									
			replay.Stop();
			replay.Clear();
			
			base.Reset(resetAll);

			m_pinsAreActive = false;
			for(int i = 0; i < Pins.Count(); ++i)
			{
				Pins[i].BecomeKinematic();
			}

			ResetCamera();
		}

		protected override void OnUpdate(GameTime gameTime)
		{
			// Overall game updates go here
			float dt = gameTime.ElapsedGameTime()/1000.0f;

			base.OnUpdate(gameTime);
			replay.Update(this, gameTime);

			// State-specific updates
			switch(State)
			{
				case GameState.PhysicsSimulation:
				{
					//Attach the camera after being released
					if(m_cameraAttachTime > 0)
					{
						m_cameraAttachTime -= gameTime.ElapsedGameTime();
						if(m_cameraAttachTime <= 0)
						{
							CurrentCamera.Attach(ActivePuck);
						}
					}

					if(!m_pinsAreActive)
					{
						//once the puck is past the foul line, activate the pins
						if(ActivePuck.Position.Z <= -18f)
						{
							replay.BeginRecord();

							CurrentCamera.Detach();
							m_pinsAreActive = true;
							for(int i = 0; i < Pins.Count(); ++i)
							{
								Pins[i].BecomeDynamic();
							}
						}
					}

					// 1. Keep waiting while the puck or any pin is still moving, then until the timeout has passed
					bool pinActionActive = ActivePuck.IsActive();
					for(int i = 0; i < Pins.Count(); ++i)
					{
						if(Pins[i].IsActive())
						{
							pinActionActive = true;
							break;
						}
					}
					if(pinActionActive)
						break;

					// This is reached only when the puck and every pin are at rest.
					m_pinActionTimeout-= gameTime.ElapsedGameTime();
					if(m_pinActionTimeout > 0)
						break;
					
					{
						// 2. All pins should have stopped moving (or should have been removed)
						m_pinsKnockedDown = 0;
						m_pinsUp = 0;
						for(int p = 0; p < Pins.Count(); ++p)
						{
							Pin pin = Pins[p];
							
							// Disabled pins are skipped. Fallen pins are disabled here, so the
							// next ball of the frame counts only newly felled pins.
							if(pin.Enabled)
							{
								if(pin.IsUp())
								{
									m_pinsUp++;
								}
								else
								{
									if(pin.Enabled) ++m_pinsKnockedDown;
									pin.Enabled = false;
								}
							}
						}
					}

					// 3. Let's clean up our other mess
					for(int i = 0; i < Props.Count(); ++i)
					{
						Prop prop = Props[i];
						if(prop.Cleanup())
						{
							prop.Enabled = false;
						}
					}
					
					// 4. Score the shot
					{
						replay.StopRecording();

						CurrentFrame.AddScore(m_pinsKnockedDown);
						OnFrameUpdated();
						
						//Transition to the next turn
						PhysicsEnabled = false;
						// When no pin is left standing, the replay plays, twice for a strike
						// frame. Otherwise the game moves to Scoring if the frame is complete, or
						// back to Aiming.
						if(m_pinsUp == 0)
						{
							if(CurrentFrame.IsStrike)
								m_numReplays = 2;
							else
								m_numReplays = 1;

							replay.TimeScale = FLICK_GESTURE_COMPENSATION;
							replay.Play();
							NextState = GameState.Replay;
						}
						else
						{
							if(CurrentFrame.IsComplete)
							{
								NextState = GameState.Scoring;
							}
							else
							{
								NextState = GameState.Aiming;
							}
						}
					}
					break;

				}
				case GameState.Replay:
					// Each time a playback stops, one replay is used up. The next one gets a fresh
					// camera. When none remain, the same frame-complete check picks Scoring or
					// Aiming.
					if(replay.State == Replay.ReplayState.Stopped)
					{
						m_numReplays -= 1;
						if(m_numReplays <= 0)
						{
							replay.Clear();
							if(CurrentFrame.IsComplete)
							{
								NextState = GameState.Scoring;
							}
							else
							{
								NextState = GameState.Aiming;
							}
						}
						else
						{
							SetReplayCamera();
							replay.Reset();
							replay.Play();
						}
					}
					break;
				// When the countdown ends, the table is fully reset and play advances to the next
				// frame with a save, or the game finishes after the last frame. The new frame is
				// not complete, so OnStateChanged takes its else branch on entering Aiming.
				case GameState.Scoring:
				{
					m_scoringTimer -= dt;
					if(m_scoringTimer <= 0f)
					{
						if(CurrentFrame.NextFrame != null)
						{
							Reset(true);
							NextState = GameState.Aiming;
							this.CurrentFrame = CurrentFrame.NextFrame;
							SaveState();
						}
						else
						{
							FinishGame();
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// On entering Aiming, the rack is fully reset only if no pin stood after the last shot,
		/// for example for a tenth-frame bonus ball after a strike. Otherwise the standing pins
		/// remain.
		/// </summary>
		protected override void OnStateChanged(GameState prevState, GameState newState)
		{
			switch(newState)
			{
				case GameState.Aiming:
					BowlingShell.MyAvatar.SetAnimation(AvatarProp.Animation.Idle);

					//Frame Statistics
					if(CurrentFrame.IsComplete)
					{
						Reset(true);

						//Increment the frames
						if(CurrentFrame.NextFrame != null)
						{
							this.CurrentFrame = CurrentFrame.NextFrame;
							SaveState();
						}
						else
						{
							FinishGame();
						}
					}
					else
					{
						//Reset some stuff 
						Reset(m_pinsUp == 0);
						SaveState();
					}
					break;
				case GameState.Replay:
					PhysicsEnabled = false;
					SetReplayCamera();
					break;
				case GameState.Scoring:
					if(CurrentFrame.IsStrike)
					{
						BowlingShell.MyAvatar.SetAnimation(AvatarProp.Animation.Celebrate);
					}
					else if(CurrentFrame.IsSpare)
					{
						BowlingShell.MyAvatar.SetAnimation(AvatarProp.Animation.Clap);
					}
					else if(CurrentFrame.FrameTotal >= 6)
					{
						BowlingShell.MyAvatar.SetAnimation(AvatarProp.Animation.Yawn);
					}
					else
					{
						BowlingShell.MyAvatar.SetAnimation(AvatarProp.Animation.Cry);
					}

					m_scoringTimer = SCORE_DISPLAY_TIME;
					
					CurrentCamera.Stop();
					CurrentCamera.Detach();
					CurrentCamera.SetFromLocator(BowlingShell.Environment.Model.GetNodeMatrix("avacam_locator"));
					break;
			}
		}

		/// <summary>
		/// Refills the pool with "cam1_locator" to "cam3_locator" whenever it is empty. Each
		/// locator is used once before the pool refills.
		/// </summary>
		private void SetReplayCamera()
		{
			if(replayCameras.Count() == 0)
			{
				//Refill the list of replay cameras
				for(int i = 1; i <= 3; ++i)
				{
					replayCameras.Add(BowlingShell.Environment.Model.GetNodeMatrix("cam" + i + "_locator"));
				}
			}

			//pick a random camera and remove it so each one gets used
			int camIndex = NoodlesSystem.Random(replayCameras.Count()); //mix it up 
			Matrix cameraLocator = replayCameras[camIndex];
			replayCameras.RemoveAt(camIndex);

			CurrentCamera.SetFromLocator(cameraLocator);
		}

		/// <summary>
		/// In Aiming, camera input is handled only when puck input reports that it did nothing.
		/// </summary>
		public override void HandleInput(GameTime gameTime)
		{
			TouchCollection touches = touchInput.GetState();
			switch(State)
			{
				case GameState.Aiming:
					if(Enabled)
					{
						if( HandlePuckInput(gameTime) == false)
						{
							HandleCameraInput(gameTime, BaseGame.CameraConstraints.Aiming);
						}
					}
					break;
				case GameState.PhysicsSimulation:
					if(XnaGame.Instance.IsActive && touches.Count() > 0 && touches.Get(0).State == TouchState.Pressed)
					{
						// Once the pins are active, a tap skips the rest of the shot. Before that,
						// it fast-forwards the slide.
						if(m_pinsAreActive)
						{
							Skip();
						}
						else
						{
							float dt;
							// Steps physics, camera, actors and OnUpdate with the same frame time
							// until the puck passes Z -20, slows below 0.01, or the state leaves
							// physics. This carries it past the -18 point where OnUpdate activates
							// the pins.
							while(IsPhysicsSimulating() && ActivePuck.Position.Z > -20f && ActivePuck.Velocity.Length() > 0.01f)
							{
								dt = gameTime.ElapsedGameTime()/1000.0f;
								Space.Update(dt);
								CurrentCamera.Update(gameTime); //updated here to save GPU time
								N3DActor.UpdateActors(gameTime);

								OnUpdate(gameTime);
							}
						}
					}
					break;
				case GameState.Replay:
					if(replay.State == Replay.ReplayState.Playing)
					{
						if(XnaGame.Instance.IsActive && touches.Count() > 0 && touches.Get(0).State == TouchState.Pressed)
						{
							// Zeroing m_numReplays makes the next Replay update leave the state
							// once it sees playback stopped.
							replay.Stop();
							replay.Clear();
							m_numReplays = 0;
						}
					}
					break;
				case GameState.Scoring:
					if(XnaGame.Instance.IsActive && touches.Count() > 0 && touches.Get(0).State == TouchState.Pressed)
					{
						// A zero timer makes the next Scoring update advance at once.
						m_scoringTimer = 0;
					}
					break;
			}
		}
	}
}
