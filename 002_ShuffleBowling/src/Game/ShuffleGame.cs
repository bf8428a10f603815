/*
 * Runs a shuffleboard game of seven rounds, each with up to four pucks flicked one at a time. A
 * flick starts a replay recording and physics simulation. OnUpdate ends the simulation once no
 * prop has been active for 1200 ms in total, or after 10 s, then keeps the puck in Pucks and Props
 * and calls OnReplayFinished, which either hands the player a new puck or, after the fourth,
 * switches to scoring. Scoring visits one scoring puck every 1500 ms, moving the camera to it and
 * adding its zone value; when none remain it either starts the next round with a full reset or
 * finishes the game.
 */
using System;
using Noodles;
using Noodles.Game;
using Noodles.IO;
using Noodles.Input;
using Noodles.N3D;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Game
{
    public class ShuffleGame : BaseGame
    {
        /// <summary>
        /// Pucks per round; reaching it moves the game to scoring.
        /// </summary>
        public const int MAX_NUM_PUCKS = 4;
        /// <summary>
        /// Milliseconds the camera stays on each scored puck.
        /// </summary>
        public const int PUCK_FOCUS_TIME = 1500;
        /// <summary>
        /// Seconds after which a throw's simulation is forced to wind down.
        /// </summary>
        public const float MAX_PHYSICS_SIMULATION_TIME = 10.0f;

        /// <summary>
        /// Milliseconds of inactivity still required before a throw ends; it counts down only on
        /// inactive frames and is not restored when activity resumes.
        /// </summary>
        protected long m_actionTimeout;
        protected float m_elapsedPhysicsTime;
        protected int m_numRounds;
        protected int m_roundScore;
        protected Replay m_replay;
        private int m_focusIndex;
        private long m_focusTime;

        public Noodles.Collections.List<Puck> Pucks;
        public int Round;

        public ShuffleGame(BowlingShell shell)
            : base(shell)
        {
            Mode = GameMode.Shuffleboard;
            State = GameState.Aiming;

            m_numRounds = 7;
        }

        public override void Initialize()
        {
            base.Initialize();
            Decals = N3DModel.Create("Models/decals_shuffle");
            Decals.ReplaceTexture("table_decals", "Models/" + PersistentSettings.GetString("selected_table"));

            // Each step simulates 1/150 s and at most 6 run per frame, so a frame advances physics
            // by up to 0.04 s.
            Space.TimeStepSettings.TimeStepDuration = 1.0f / 150.0f;
            Space.TimeStepSettings.MaximumTimeStepsPerFrame = 6;

            Pucks = new Noodles.Collections.List<Puck>();
            m_replay = new Replay();
            MaxFlickVelocity = 42.0f;

            SetTableFriction(0.8f, 0.82f);
        }

        public override void NewGame()
        {
            ResetScore();
            OnGameStarted();
        }

        protected override void OnSaveState(Noodles.Collections.Dictionary<string, string> settings)
        {
            settings.Add("score", Score.ToString());
            settings.Add("round", Round.ToString());
        }

        /// <summary>
        /// Rebuilds Pucks from any Puck already in Props; the saved settings carry only score and
        /// round.
        /// </summary>
        protected override void OnLoadState(Noodles.Collections.Dictionary<string, string> settings)
        {
            Score = int.Parse(settings["score"]);
            Round = int.Parse(settings["round"]);

            // Restore pucks.
            for (int i = 0; i < Props.Count(); i++)
            {
                if (Props[i] is Puck)
                    Pucks.Add(Props[i] as Puck);
            }
            OnGameStarted();
        }

        private void OnGameStarted()
        {
            ActivePuck = CreateNewPuck();
            Reset();
        }

        public override bool IsAiming()
        {
            // Aiming also requires that no finger is touching the screen.
            return State == GameState.Aiming && touchInput.GetState().Count() == 0;
        }

        public override bool IsPhysicsSimulating()
        {
            return State == GameState.PhysicsSimulation;
        }

        protected override void OnGameFinished()
        {
            Analytics.ShuffleboardCompleted(Score);
            Console.WriteLine("Final Score: " + Score);

            BowlingShell.AwardCash((int)(Score * BowlingShell.GetParameterAsFloat("shuffle_cash_multiplier")));
            XnaGame.SendToLeaderboard(new LeaderboardItem(BowlingShell.LeaderboardShuffle) { Rating = Score, Score = Score });
        }

        protected override void OnPuckFlicked()
        {
            // Initialize the action timeout.
            m_actionTimeout = 1200;

            // Follow the new puck.
            CurrentCamera.Attach(ActivePuck);

            // Record a replay.
            m_replay.BeginRecord();

            // The change is applied through NextState, and OnStateChanged zeroes the simulation
            // clock on entry.
            NextState = GameState.PhysicsSimulation;
        }

        protected override void OnPlayerScore(int playerId, int value)
        {
            // m_roundScore feeds the five-point round achievement checked at the end of scoring;
            // values match GetPuckValue, with 4 for a puck beyond point4.
            m_roundScore += value;
            switch (value)
            {
                case 1: AwardCash((int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone1")); break;
                case 2: AwardCash((int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone2")); break;
                case 3: AwardCash((int)BowlingShell.GetParameterAsFloat("shuffle_cash_zone3")); break;
                case 4:
                    AwardCash((int)BowlingShell.GetParameterAsFloat("shuffle_cash_hanger"));
                    BowlingShell.AwardAchievement("hanger");
                    break;
            }
        }

        /// <summary>
        /// Called directly from OnUpdate when a throw's simulation ends.
        /// </summary>
        protected virtual void OnReplayFinished()
        {
            if (Pucks.Count() >= MAX_NUM_PUCKS)
            {
                CurrentCamera.Detach();
                for (int i = 0; i < Pucks.Count(); i++)
                    Pucks[i].WasScored = false;
                NextState = GameState.Scoring;
                m_focusIndex = 0;
                m_focusTime = 0;
            }
            else
            {
                // Create a new puck.
                ActivePuck = CreateNewPuck();
                
                // Enable all active pucks.
                for (int i = 0; i < Pucks.Count(); i++)
                {
                    Pucks[i].Enabled = true;
                    // Caching makes each puck's resting spot the place Reset will restore it to.
                    Pucks[i].Cache();
                }
                Reset();
            }
            SaveState();
        }

        protected override void OnStateChanged(GameState prevState, GameState newState)
        {
            switch (newState)
            { 
                    case GameState.PhysicsSimulation:
                    // Restarts the 10 s cap for each throw.
                    m_elapsedPhysicsTime = 0;
                    break;
            }
        }

        public void Reset()
        {
            Reset(false);
        }

        public override void ResetScore()
        {
            Round = 1;
            m_roundScore = 0;
            base.ResetScore();
        }

        public override void Reset(bool resetAll)
        {
            PhysicsEnabled = true;
            NextState = GameState.Aiming;

            // Stop replaying/recording.
            m_replay.Stop();
            m_replay.Clear();

            // Disable all props that lie within the front part of the table.
            for (int i = 0; i < Props.Count(); i++)
            {
                Prop prop = Props[i];
                // Any prop whose Z lies inside the flick zone at the front is disabled, including
                // pucks that stopped short.
                if (prop.Position.Z > TableFrontZ - FLICK_ZONE_LENGTH)
                    prop.Enabled = false;
            }

            // Clean out all the current pucks.
            if (resetAll)
            {
                for (int i = 0; i < Pucks.Count(); i++)
                {
                    // Each puck is destroyed and also removed from Props, where OnUpdate added it.
                    DestroyProp(Pucks[i]);
                    Props.Remove(Pucks[i]);
                }
                Pucks.Clear();
                if (ActivePuck != null)
                    DestroyProp(ActivePuck);

                // Create a new puck.
                ActivePuck = CreateNewPuck();
            }
            // Base reset runs after any new ActivePuck is created, so the camera code below has a
            // puck to target.
            base.Reset(resetAll);

            CurrentCamera.Detach();
            CurrentCamera.Target = ActivePuck.Position;
            ResetCamera();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Elapsed time is truncated to whole milliseconds; elapsedTime is the same value in
            // seconds.
            int ms = (int)gameTime.ElapsedGameTime();
            float elapsedTime = ms / 1000.0f;

            base.OnUpdate(gameTime);

            m_replay.Update(this, gameTime);

            switch (State)
            {
                case GameState.PhysicsSimulation:
                    m_elapsedPhysicsTime += elapsedTime;

                    UpdatePuckDamping();

                    // Detach the camera if the puck has fallen off the table.
                    if (ActivePuck.Position.Y < TableSurfaceY)
                        CurrentCamera.Detach();

                    // Activity of the active puck or of any prop keeps the simulation running.
                    bool isActive = ActivePuck.IsActive();
                    for (int i = 0; i < Props.Count(); i++)
                    {
                        if (Props[i].IsActive())
                        {
                            isActive = true;
                            break;
                        }
                    }

                    // Terminate if we're simulating for too long.
                    if (m_elapsedPhysicsTime >= MAX_PHYSICS_SIMULATION_TIME)
                        isActive = false;

                    if (!isActive)
                    {
                        // With 16 ms frames, about 75 inactive frames are needed to use up the
                        // initial 1200.
                        m_actionTimeout -= gameTime.ElapsedGameTime();
                        if (m_actionTimeout <= 0)
                        {
                            // End physics simulation, disable knocked-over pieces.
                            for (int i = 0; i < Props.Count(); i++)
                            {
                                Prop prop = Props[i];
                                if (prop.Cleanup())
                                    prop.Enabled = false;
                            }

                            m_replay.StopRecording();
                            // The settled puck's pose becomes its starting pose before it joins
                            // Pucks and Props.
                            ActivePuck.Cache();
                            Pucks.Add(ActivePuck);
                            Props.Add(ActivePuck);

                            // Stop Physics.
                            PhysicsEnabled = false;

                            OnReplayFinished();
                        }
                    }
                    break;
                case GameState.Scoring:
                    m_focusTime -= ms;
                    // Waits until the current puck has been shown for PUCK_FOCUS_TIME, unless a
                    // tap zeroed the timer.
                    if (m_focusTime > 0)
                        return;

                    Puck p = null;
                    int pValue = 0;

                    // Find the puck that's closest to the player.
                    for (int i = 0; i < Pucks.Count(); i++)
                    {
                        int value = GetPuckValue(Pucks[i]);
                        // Only pucks in a zone (value above 0) that have not yet been counted are
                        // candidates; among them the largest Z wins, and because of >= a later
                        // puck wins a tie.
                        if (value > 0 && !Pucks[i].WasScored)
                        {
                            if (p == null || Pucks[i].Position.Z >= p.Position.Z)
                            {
                                p = Pucks[i];
                                pValue = value;
                            }
                        }
                    }

                    // We're done with scoring.
                    if (p == null)
                    {
                        // m_roundScore is what OnPlayerScore accumulated this round.
                        if (m_roundScore >= 5)
                            BowlingShell.AwardAchievement("roadhouse_billy");

                        // Round starts at 1, so the game finishes when scoring of round 7
                        // completes.
                        if (Round >= m_numRounds)
                        {
                            FinishGame();
                        }
                        else
                        {
                            // Start the next round...
                            Round++;
                            m_roundScore = 0;
                            // A full reset destroys all pucks and creates a fresh one for the new
                            // round.
                            Reset(true);
                            SaveState();
                        }
                        return;
                    }

                    p.WasScored = true;

                    // Look at this puck.
                    Vector3 lookTo = p.Position;
                    Vector3 lookAt = p.Position;
                    // The first point is 5.1 above the puck and 0.6 toward -Z; the second is at
                    // the puck's height, 0.7 toward -Z.
                    lookTo.Z = lookTo.Z - 0.6f;
                    lookTo.Y = lookTo.Y + 5.1f;
                    lookAt.Z = lookAt.Z - 0.7f;
                    CurrentCamera.MoveAndLookTo(lookTo, lookAt);

                    // Move on to the next puck.
                    AddToScore(pValue);
                    m_focusIndex++;
                    m_focusTime = PUCK_FOCUS_TIME;
                    break;
            }
        }

        protected virtual void UpdatePuckDamping()
        {
            // Damping rises in steps toward -Z: a Z of -22 gives 0.014, -24 gives 0.0185, and
            // anything above -21 uses the puck's default.
            if (ActivePuck.Position.Z <= -23.0f)
                ActivePuck.Body.LinearDamping = 0.0185f;
            else if (ActivePuck.Position.Z <= -21.0f)
                ActivePuck.Body.LinearDamping = 0.014f;
            else
                ActivePuck.Body.LinearDamping = ActivePuck.DefaultDamping;
        }

        public virtual int GetPuckValue(Prop puck)
        {
            // Pucks below the table surface have fallen off and return -1.
            if (puck.Position.Y < TableSurfaceY)
                return -1;
            else if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point4").M43)
                return 4;                
            else if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point3").M43)
                return 3;
            else if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point2").M43)
                return 2;
            else if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point1").M43)
                return 1;
            else
                return 0;
        }

        public override void HandleInput(GameTime gameTime)
        {
            TouchCollection touches = touchInput.GetState();
            switch (State)
            {
                case GameState.Aiming:
                    // Puck input takes priority; the camera responds only when the puck input was
                    // not handled.
                    if (Enabled && !HandlePuckInput(gameTime))
                        HandleCameraInput(gameTime, CameraConstraints.Aiming);
                    break;
                case GameState.PhysicsSimulation:
                    // A new press during simulation skips ahead.
                    if (touches.Count() > 0 &&
                        touches.Get(0).State == TouchState.Pressed)
                        Skip();
                    break;
                case GameState.Replay:
                    // Player can stop the replay.
                    if (m_replay.State != Replay.ReplayState.Playing)
                        return;
                    if (touches.Count() > 0 &&
                        touches.Get(0).State == TouchState.Pressed)
                        m_replay.Stop();
                    break;
                case GameState.Scoring:
                    // A tap zeroes the focus timer so the next puck is scored on the following
                    // update.
                    if (touches.Count() > 0 && touches.Get(0).State == TouchState.Pressed)
                        m_focusTime = 0;
                    break;
            }
        }
    }
}
