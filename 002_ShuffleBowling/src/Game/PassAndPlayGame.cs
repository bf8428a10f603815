/*
 * Runs a two-player pass-and-play shuffleboard match, and provides the easing camera that frames
 * it. HandleInput moves Ready to Aiming on a touch, and a flick moves to PhysicsSimulation.
 * OnUpdate then waits for the table to settle, stores the puck, and calls OnReplayFinished. That
 * call either passes the turn to the other player or, once eight pucks are stored, enters Scoring.
 * On entering Scoring, OnStateChanged picks the round's scoring player and marks which pucks
 * count. OnUpdate then visits the counting pucks one at a time, before crediting the round total
 * and either finishing the game or starting a new round. Scores, round and current player are
 * persisted through OnSaveState and OnLoadState.
 */
using System.Linq;
using System.Text;
using Noodles;
using Noodles.Game;
using Noodles.Input;
using Noodles.IO;
using Noodles.Collections;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Game
{
    public class PassAndPlayGame : BaseGame
    {
        public const int MAX_NUM_PUCKS = 4;
        public const int NUM_PLAYERS = 2;
        /// <summary>
        /// A game ends when the higher of the two totals is at least this value, checked only after
        /// a round's points are credited.
        /// </summary>
        public const int POINTS_TO_WIN = 15;
        /// <summary>
        /// Milliseconds the camera stays on each scored puck; m_focusTime counts it down using
        /// elapsed game time in milliseconds.
        /// </summary>
        public const int PUCK_FOCUS_TIME = 1500;
        /// <summary>
        /// Indexed by player id and allocated in Initialize, so Initialize must run before
        /// ResetScore, OnLoadState or GetPlayerScore.
        /// </summary>
        private int[] m_scores;
        private int m_focusIndex;
        /// <summary>
        /// Milliseconds of stillness required before a shot counts as finished; it is set at the
        /// flick and drained only on frames where nothing is active.
        /// </summary>
        private long m_actionTimeout;
        /// <summary>
        /// Countdown before the next scored puck is shown; a touch during Scoring sets it to zero
        /// to advance at once.
        /// </summary>
        private long m_focusTime;
        /// <summary>
        /// Sum of puck values received by OnPlayerScore during the current round's scoring; it is
        /// added to m_scoringPlayer's total when scoring ends.
        /// </summary>
        private int m_roundScore;
        /// <summary>
        /// Owner of the counting puck with the smallest Z, chosen in OnStateChanged; it also
        /// becomes the player who starts the next round.
        /// </summary>
        private int m_scoringPlayer;
        private Replay m_replay;
        /// <summary>
        /// Pucks whose shot has finished; the active puck joins only after it settles, and eight
        /// entries trigger scoring.
        /// </summary>
        public List<Puck> Pucks;
        public int Round;
        public int Player; // 0: human #1, 1: human #2 or bot
        
        public PassAndPlayGame(BowlingShell shell)
            : base(shell)
        {
            Mode = GameMode.Shuffleboard_2P;
            State = GameState.Ready;
        }
        /// <summary>
        /// Loads the decal model, applies the persisted table texture, and configures physics
        /// stepping and flick limits for this mode.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.Decals = Noodles.N3D.N3DModel.Create("Models/decals_shuffle");
            this.Decals.ReplaceTexture("table_decals", "Models/" + PersistentSettings.GetString("selected_table"));
          
            // With 1/150 s steps and at most 6 steps per frame, the simulation advances at most
            // 0.04 s of physics per rendered frame.
            this.Space.TimeStepSettings.TimeStepDuration = 1f / 150f;
            this.Space.TimeStepSettings.MaximumTimeStepsPerFrame = 6;
            this.Pucks = new List<Puck>();
            this.m_replay = new Replay();
            this.MaxFlickVelocity = 42f;

            this.SetTableFriction(0.80f, 0.82f);

            // initialize scores
            this.m_scores = new int[NUM_PLAYERS];
        }
        /// <summary>
        /// Clears totals, round and turn, then creates the first puck for player 0.
        /// </summary>
        public override void NewGame()
        {
            this.ResetScore();
            this.OnGameStarted();
        }
        /// <summary>
        /// Writes the keys score0, score1, round and player; Dictionary.Add throws if the settings
        /// already hold any of them.
        /// </summary>
        protected override void OnSaveState(Dictionary<string, string> settings)
        {
            for (int i = 0; i < NUM_PLAYERS; i++)
            {
                settings.Add("score" + i, m_scores[i].ToString());
            }
            settings.Add("round", this.Round.ToString());
            settings.Add("player", Player.ToString());
        }
        /// <summary>
        /// Reads back the keys written by OnSaveState; a missing key or non-numeric value throws.
        /// Pucks is rebuilt from the Puck instances present in Props at this point, and a fresh
        /// active puck is then created for the restored player.
        /// </summary>
        protected override void OnLoadState(Dictionary<string, string> settings)
        {
            for (int i = 0; i < NUM_PLAYERS; i++)
            {
                this.m_scores[i] = int.Parse(settings["score" + i]);
            }
            this.Round = int.Parse(settings["round"]);
            Player = int.Parse(settings["player"]);
            int c = this.Props.Count();
            for (int i = 0; i < c; i++)
            {
                if (this.Props[i] is Puck)
                {
                    this.Pucks.Add((Puck)this.Props[i]);
                }
            }
            this.OnGameStarted();
        }
        /// <summary>
        /// Creates the active puck for the current Player before Reset, which needs a non-null
        /// ActivePuck to aim the camera.
        /// </summary>
        private void OnGameStarted()
        {
            this.ActivePuck = this.CreateNewPuck(this.Player);
            this.Reset();
        }
        /// <summary>
        /// True only while in the Aiming state with no finger on the screen.
        /// </summary>
        public override bool IsAiming()
        {
            return this.State == GameState.Aiming && this.touchInput.GetState().Count() == 0;
        }
        public override bool IsPhysicsSimulating()
        {
            return this.State == GameState.PhysicsSimulation;
        }
        protected override void OnGameFinished()
        {
            Analytics.PassAndPlayCompleted();
        }
        /// <summary>
        /// The camera follows the flicked puck and replay recording starts; the 1200 ms quiet
        /// period must later be drained by OnUpdate before the shot ends.
        /// </summary>
        protected override void OnPuckFlicked()
        {
            this.m_actionTimeout = 1200;
            this.CurrentCamera.Attach(this.ActivePuck);
            this.m_replay.BeginRecord();
            this.NextState = GameState.PhysicsSimulation;
        }
        /// <summary>
        /// The playerId argument is ignored; all round points go to m_scoringPlayer when scoring
        /// ends.
        /// </summary>
        protected override void OnPlayerScore(int playerId, int value)
        {
            this.m_roundScore += value;
        }
        /// <summary>
        /// Called by OnUpdate once a shot has settled and the puck is stored.
        /// </summary>
        protected virtual void OnReplayFinished()
        {
            // Eight stored pucks end the round; with two players alternating, that is four shots
            // each.
            if (this.Pucks.Count() >= 8)
            {
                this.CurrentCamera.Detach();
                for (int i = 0; i < this.Pucks.Count(); i++)
                {
                    // Clearing every WasScored flag lets OnStateChanged re-mark which pucks count
                    // this round.
                    this.Pucks[i].WasScored = false;
                }
                this.NextState = GameState.Scoring;
                this.m_focusIndex = 0;
                this.m_focusTime = 0;
            }
            else
            {
                // Alternates the turn: 0 becomes 1, and 1 wraps back to 0.
                this.Player += 1;
                if (this.Player >= NUM_PLAYERS)
                {
                    this.Player = 0;
                }
                this.ActivePuck = this.CreateNewPuck(this.Player);
                // Stored pucks are re-enabled and cached before Reset, so Reset's front-zone check
                // alone decides which of them end up disabled.
                for (int i = 0; i < this.Pucks.Count(); i++)
                {
                    this.Pucks[i].Enabled = true;
                    this.Pucks[i].Cache();
                }
                this.Reset();

				// Saving after every turn lets a reload resume at the next player's shot.
				this.SaveState();
            }
        }
        public void Reset()
        {
            this.Reset(false);
        }
        /// <summary>
        /// Round numbering starts at 1, and player 0 always opens a fresh game.
        /// </summary>
        public override void ResetScore()
        {
            this.Player = 0;
            this.Round = 1;
            this.m_roundScore = 0;
            for (int i = 0; i < NUM_PLAYERS; i++)
            {
                m_scores[i] = 0;
            }
            base.ResetScore();
        }
        /// <summary>
        /// A plain reset stops and clears the replay, disables props in the flick zone near the
        /// front edge, and re-aims the camera at the active puck. With resetAll, every stored puck
        /// and the active puck are also destroyed and a new puck is created for Player.
        /// </summary>
        public override void Reset(bool resetAll)
        {
            this.PhysicsEnabled = true;
            this.NextState = GameState.Ready;
            this.m_replay.Stop();
            this.m_replay.Clear();
            int c = this.Props.Count();
            for (int i = 0; i < c; i++)
            {
                Prop prop = this.Props[i];
                // Props within 8 units of the front edge are disabled on every reset, not
                // only full resets.
                if (prop.Position.Z > this.TableFrontZ - FLICK_ZONE_LENGTH) // disable temp props
                {
                    prop.Enabled = false;
                }
            }
            if (resetAll)
            {
                // remove pucks
                int n = this.Pucks.Count();
                // Props entries are removed while Pucks keeps its length until Clear, so indexing
                // Pucks by i stays valid through the loop.
                for (int i = 0; i < n; i++)
                {
                    this.DestroyProp(this.Pucks[i]);
                    this.Props.Remove(this.Pucks[i]);
                }
                this.Pucks.Clear();
                if (this.ActivePuck != null)
                {
                    this.DestroyProp(this.ActivePuck);
                }
                this.ActivePuck = this.CreateNewPuck(this.Player);
            }
            base.Reset(resetAll);
            this.CurrentCamera.Detach();
            // ActivePuck must be non-null here; every caller shown creates one before reaching
            // this point.
            this.CurrentCamera.Target = this.ActivePuck.Position;
            this.ResetCamera();
        }
        protected override void OnUpdate(GameTime gameTime)
        {
            // Elapsed time is truncated to whole milliseconds for the scoring countdown.
            int elapsed = (int)gameTime.ElapsedGameTime();

            base.OnUpdate(gameTime);
            // The replay is updated every frame, whatever the state.
            this.m_replay.Update(this, gameTime);
            switch (this.State)
            {
                case GameState.PhysicsSimulation:
                    {

                        this.UpdatePuckDamping();
                        // The camera stops following once the puck drops below the table surface.
                        if (ActivePuck.Position.Y < TableSurfaceY)
                        {
                            CurrentCamera.Detach();
                        }

                        // check if the shot is finished
                        bool active = this.ActivePuck.IsActive();
                        int c = this.Props.Count();
                        for (int i = 0; i < c; i++)
                        {
                            if (this.Props[i].IsActive())
                            {
                                active = true;
                                break;
                            }
                        }
                        if (!active)
                        {
                            // The timeout is never refilled when motion resumes, so quiet time
                            // accumulates. For example, 700 ms still, then movement, then 500 ms
                            // still, uses up the 1200 ms.
                            this.m_actionTimeout -= gameTime.ElapsedGameTime();
                            if (this.m_actionTimeout <= 0)
                            {
                                for (int i = 0; i < c; i++)
                                {
                                    Prop prop = this.Props[i];
                                    // Props whose Cleanup returns true are disabled before the
                                    // turn ends.
                                    if (prop.Cleanup())
                                    {
                                        prop.Enabled = false;
                                    }
                                }
                                this.m_replay.StopRecording();
                                this.ActivePuck.Cache();
                                // The puck joins both lists, so it is scored, restored by
                                // OnLoadState, and handled by Reset's front-zone check like other
                                // props.
                                this.Pucks.Add(this.ActivePuck);
                                this.Props.Add(this.ActivePuck);
                                // Physics stays off until the next Reset turns it back on.
                                this.PhysicsEnabled = false;
                                this.OnReplayFinished();
                            }
                        }
                    }
                    break;
                case GameState.Scoring:
                    {
                        this.m_focusTime -= elapsed;
                        if (this.m_focusTime <= 0)
                        {
                            // get the next scoring puck, furthest from the end first
                            Puck puck = null;
                            int value = 0, n = this.Pucks.Count();
                            for (int i = 0; i < n; i++)
                            {
                                int pValue = this.GetPuckValue(Pucks[i]);
                                if (pValue > 0 && !Pucks[i].WasScored && (puck == null || Pucks[i].Position.Z >= puck.Position.Z))
                                {
                                    puck = Pucks[i];
                                    value = pValue;
                                }
                            }
                            
                            // If nothing scored all round, m_roundScore is 0 and m_scoringPlayer
                            // keeps its earlier value, so no points are added and that player
                            // starts next.
                            if (puck == null) // no points scored
                            {
                                // update total score and switch to opposing player
                                this.m_scores[this.m_scoringPlayer] += this.m_roundScore;
                                int score = 0, nPlayers = NUM_PLAYERS;
                                for (int i = 0; i < nPlayers; i++)
                                {
                                    // The game ends when either total reaches the target. For
                                    // example, totals of 13 and 16 give 16, which is at least 15,
                                    // so FinishGame runs.
                                    score = Math.Max(m_scores[i], score);
                                }
                                if (score >= PassAndPlayGame.POINTS_TO_WIN) // game over?
                                {
                                    this.FinishGame();
                                }
                                else // next round!
                                {
                                    this.Round += 1;
                                    // The round's scoring player opens the next round.
                                    this.Player = this.m_scoringPlayer;
                                    this.m_roundScore = 0;
                                    // A full reset clears every puck from the table, and the save
                                    // then records the new round and starting player.
                                    this.Reset(true);
                                    this.SaveState();
                                }
                            }
                            else // focus on the next puck to be scored
                            {
                                puck.WasScored = true;
                                Vector3 position = puck.Position;
                                Vector3 target = puck.Position;
                                // The camera is placed 5.1 above and 0.6 toward smaller Z of the
                                // puck, looking at a point 0.7 toward smaller Z, for a near
                                // top-down view. MoveAndLookTo eases it there over later frames.
                                position.Z -= 0.6f;
                                position.Y += 5.1f;
                                target.Z -= 0.7f;
                                this.CurrentCamera.MoveAndLookTo(position, target);
                                // The puck's value goes through AddToScore, while the round total
                                // collects in m_roundScore.
                                this.AddToScore(value);
                                this.m_focusIndex++;
                                this.m_focusTime = PUCK_FOCUS_TIME;
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Only the change to Scoring is handled. The code makes three passes over the stored
        /// pucks. The first finds the lowest-Z positive-value puck, whose owner becomes
        /// m_scoringPlayer, and marks non-scoring pucks done. The second finds the opponent's
        /// lowest unscored Z. The third marks everything except the scoring player's pucks below
        /// that Z. For example, if player 0 has pucks at -30 and -27 and player 1 has one at -28,
        /// only the puck at -30 counts.
        /// </summary>
        protected override void OnStateChanged(GameState prevState, GameState newState)
        {
            switch (newState)
            {
                case GameState.Scoring:
                    // find the smallest scoring Z position and set the scoring player id
                    float minZ = this.TableFrontZ;
                    for (int i = 0; i < this.Pucks.Count(); i++)
                    {
                        Puck puck = this.Pucks[i];
                        int value = this.GetPuckValue(puck);
                        if (value > 0 && puck.Position.Z < minZ)
                        {
                            minZ = puck.Position.Z;
                            this.m_scoringPlayer = puck.PlayerId;
                        }
                        else if (value <= 0)
                        {
                            puck.WasScored = true;
                        }
                    }
                    // find the smallest opposing player Z position
                    minZ = this.TableFrontZ;
                    for (int i = 0; i < this.Pucks.Count(); i++)
                    {
                        Puck puck = this.Pucks[i];
                        if (!puck.WasScored && puck.PlayerId != this.m_scoringPlayer)
                        {
                            if (puck.Position.Z < minZ)
                            {
                                minZ = puck.Position.Z;
                            }
                        }
                    }
                    // mark the scoring player's pucks behind the opponents' as scored
                    for (int i = 0; i < this.Pucks.Count(); i++)
                    {
                        Puck puck = this.Pucks[i];
                        if (puck.PlayerId != this.m_scoringPlayer || puck.Position.Z >= minZ)
                        {
                            puck.WasScored = true;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Only the active puck's damping is changed: 0.0185 at Z -23 or less, 0.014 from -23 up to
        /// -21, and its default damping elsewhere.
        /// </summary>
        protected virtual void UpdatePuckDamping()
        {
            if (this.ActivePuck.Position.Z <= -23f)
            {
                this.ActivePuck.Body.LinearDamping = 0.0185f;
            }
            else if (this.ActivePuck.Position.Z <= -21f)
            {
                this.ActivePuck.Body.LinearDamping = 0.014f;
            }
            else
            {
                this.ActivePuck.Body.LinearDamping = this.ActivePuck.DefaultDamping;
            }
        }
        /// <summary>
        /// Returns -1 for a puck below the table surface and 0 when no zone matches. Otherwise it
        /// compares Z with the Z translation (M43) of the point4 to point1 nodes, in that order,
        /// and returns the first value whose boundary the puck lies below.
        /// </summary>
        public virtual int GetPuckValue(Prop puck)
        {
            if (puck.Position.Y < TableSurfaceY)
            {
                return -1;
            }
            // check the zone fixtures to see where the puck landed
            if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point4").M43)
            {
                return 4;
            }
            else if(puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point3").M43)
            {
                return 3;
            }
            else if(puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point2").M43)
            {
                return 2;
            }
            else if (puck.Position.Z < BowlingShell.TableSurface.GetNodeMatrix("point1").M43)
            {
                return 1;
            }
            return 0; // nothing matched
        }
        /// <summary>
        /// playerId must be 0 or 1; any other index throws IndexOutOfRangeException.
        /// </summary>
        public int GetPlayerScore(int playerId)
        {
            return m_scores[playerId];
        }
        /// <summary>
        /// Only the first touch is examined. In Aiming, the camera handles input only when
        /// HandlePuckInput did not take it. In Replay, a press stops playback only while it is
        /// playing.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            TouchCollection touchState = touchInput.GetState();
            switch (this.State)
            {
                case GameState.Ready:
                    if (touchState.Count() > 0 && touchState.Get(0).State == TouchState.Pressed)
                    {
                        NextState = GameState.Aiming;
                    }
                    break;
                case GameState.Aiming:
                    if (this.Enabled)
                    {
                        if (!this.HandlePuckInput(gameTime))
                        {
                            this.HandleCameraInput(gameTime, BaseGame.CameraConstraints.Aiming);
                        }
                    }
                    break;
                case GameState.PhysicsSimulation:
                    if (touchState.Count() > 0 && touchState.Get(0).State == TouchState.Pressed)
                    {
                        this.Skip();
                    }
                    break;
                case GameState.Replay:
                    if (this.m_replay.State == Replay.ReplayState.Playing && touchState.Count() > 0 && touchState.Get(0).State == TouchState.Pressed)
                    {
                        this.m_replay.Stop();
                    }
                    break;
                case GameState.Scoring:
                    if (touchState.Count() > 0)
                    {
                        switch (touchState.Get(0).State)
                        {
                            case TouchState.Pressed:
                                // Zeroing the countdown makes the next OnUpdate show the next puck
                                // or end the round at once.
                                this.m_focusTime = 0;
                                break;
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Holds a Position and Target pair that can orbit a pivot within clamped angles, ease the
    /// pivot toward an attached prop, and ease toward a destination set by MoveTo or MoveAndLookTo.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Per-second growth of the follow blend. After Attach it rises from 0 to 1 in about 1.67
        /// s, after which the pivot jumps fully onto the prop each frame.
        /// </summary>
        private const float FOLLOW_RATE = 0.6f;
        private Prop m_prop;
        private Vector3 m_destination;
        private Vector3 m_targetDestination;
        private bool m_hasDestination;
        private float m_followAmt;

        #region Pivoting
        public Vector3 Position, Target;
        public Vector3 Pivot;
        private Vector3 m_targetPivot;
        private float m_targetAngle;
        private float m_targetDistance;
        private float m_cameraAngle;
        private float m_cameraDistance;
        private float m_initialCameraAngle;
        private float m_initialTargetAngle;
        private float m_pivotRange;
        #endregion

        public Camera() { }
        /// <summary>
        /// Easing is per frame rather than per second. An unattached pivot closes 10% of its gap
        /// each frame, and destinations close 10% for both Position and Target. Each snaps to its
        /// goal once within 0.04 and 0.01 respectively; Target snaps with Position even if it has
        /// not converged.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            float alpha = 0.1f;
            if (m_prop != null)
            {
                this.m_followAmt = Noodles.Math.Min(this.m_followAmt + FOLLOW_RATE * gameTime.ElapsedGameTime() / 1000f, 1f);
                alpha = m_followAmt;
                this.m_targetPivot = m_prop.Position;
            }
            if (!this.Pivot.Equals(this.m_targetPivot))
            {
                this.Pivot.X += (this.m_targetPivot.X - this.Pivot.X) * alpha;
                this.Pivot.Y += (this.m_targetPivot.Y - this.Pivot.Y) * alpha;
                this.Pivot.Z += (this.m_targetPivot.Z - this.Pivot.Z) * alpha;
                if (Noodles.Vector3.Distance(this.Pivot, this.m_targetPivot) <= 0.04f)
                {
                    this.Pivot = this.m_targetPivot;
                }
                // Re-placing Position and Target around the moved pivot keeps the current clamped
                // angles; Y is left unchanged.
                this.RevolveAroundPivot(0);
            }
            if (this.m_hasDestination)
            {
                this.Position.X += (this.m_destination.X - this.Position.X) * 0.1f;
                this.Position.Y += (this.m_destination.Y - this.Position.Y) * 0.1f;
                this.Position.Z += (this.m_destination.Z - this.Position.Z) * 0.1f;
                this.Target.X += (this.m_targetDestination.X - this.Target.X) * 0.1f;
                this.Target.Y += (this.m_targetDestination.Y - this.Target.Y) * 0.1f;
                this.Target.Z += (this.m_targetDestination.Z - this.Target.Z) * 0.1f;
                if (Noodles.Vector3.Distance(this.Position, m_destination) <= 0.01f)
                {
                    this.Position = this.m_destination;
                    this.Target = this.m_targetDestination;
                    this.m_hasDestination = false;
                }
            }
        }
        /// <summary>
        /// Reports only destination movement, not pivot easing.
        /// </summary>
        public bool IsMoving()
        {
            return this.m_hasDestination;
        }
        /// <summary>
        /// Angle in the XZ plane from Position toward Target.
        /// </summary>
        public float Facing()
        {
            Vector2 start = new Vector2(Position.X, Position.Z);
            Vector2 target = new Vector2(Target.X, Target.Z);
            return Math.AngleBetweenPoints(start, target);
        }
        public void Attach(Prop prop)
        {
            // Restarting the blend at zero makes the camera ease onto the new prop instead of
            // jumping.
            this.m_followAmt = 0f;
            this.m_prop = prop;
        }
        public void Detach()
        {
            this.m_prop = null;
        }
        /// <summary>
        /// Cancels the destination and freezes the pivot, but an attached prop resets the pivot
        /// target on the next Update.
        /// </summary>
        public void Stop()
        {
            this.m_hasDestination = false;
            this.m_targetPivot = this.Pivot;
        }
        /// <summary>
        /// Keeps the current Target minus Position offset, so the view direction is preserved. For
        /// example, Position (0,5,0) and Target (0,0,-2) moving to (1,5,0) gives a target
        /// destination of (1,0,-2).
        /// </summary>
        public void MoveTo(float x, float y, float z)
        {
            this.m_hasDestination = true;
            this.m_destination = new Vector3(x, y, z);
            Vector3 diff = Vector3.Subtract(Target, Position);
            this.m_targetDestination = Vector3.Add(m_destination, diff);
        }
        public void MoveAndLookTo(Vector3 position, Vector3 target)
        {
            this.m_hasDestination = true;
            this.m_destination = position;
            this.m_targetDestination = target;
        }
        /// <summary>
        /// Target is placed two direction lengths ahead of the position.
        /// </summary>
        public void Set(Vector3 position, Vector3 direction)
        {
            this.Position = position;
            this.Target = Vector3.Add(position, Vector3.Multiply(direction, 2));
        }
        /// <summary>
        /// The normalized initial angles become the centres of the plus-or-minus range clamp used
        /// by RevolveAroundPivot. Target and Position are placed on circles of their own distances
        /// around the pivot in XZ, and Y is left as it was.
        /// </summary>
        public void SetPivotPoint(Vector3 pivot, float targetAngle, float targetDistance,
            float cameraAngle, float cameraDistance, float range)
        {
            this.Pivot = pivot;
            this.m_targetPivot = pivot;
            this.m_pivotRange = range;
            this.m_initialTargetAngle = Math.NormalizeAngle(targetAngle);
            this.m_targetAngle = targetAngle;
            this.m_targetDistance = targetDistance;
            this.m_initialCameraAngle = Math.NormalizeAngle(cameraAngle);
            this.m_cameraAngle = cameraAngle;
            this.m_cameraDistance = cameraDistance;
            Vector2 p = new Vector2(Pivot.X, Pivot.Z);

            Target.X = p.X + m_targetDistance * Math.Cos(m_targetAngle);
            Target.Z = p.Y + m_targetDistance * Math.Sin(m_targetAngle);
            Position.X = p.X + m_cameraDistance * Math.Cos(m_cameraAngle);
            Position.Z = p.Y + m_cameraDistance * Math.Sin(m_cameraAngle);
        }
        /// <summary>
        /// Without instant, only the goal changes and Update eases the pivot toward it.
        /// </summary>
        public void MovePivotTo(Vector3 position, bool instant)
        {
            if (instant)
            {
                this.Pivot = position;
            }
            m_targetPivot = position;
        }
        /// <summary>
        /// Both angles move by amt, are normalized, and are clamped to their initial angle plus or
        /// minus m_pivotRange; then X and Z are recomputed around the current pivot.
        /// </summary>
        public void RevolveAroundPivot(float amt)
        {
            Vector2 p = new Vector2(Pivot.X, Pivot.Z);
            m_targetAngle = Math.Clamp(Math.NormalizeAngle(m_targetAngle + amt), 
                m_initialTargetAngle - m_pivotRange, m_initialTargetAngle + m_pivotRange);
            m_cameraAngle = Math.Clamp(Math.NormalizeAngle(m_cameraAngle + amt), 
                m_initialCameraAngle - m_pivotRange, m_initialCameraAngle + m_pivotRange);
            Target.X = p.X + m_targetDistance * Math.Cos(m_targetAngle);
            Target.Z = p.Y + m_targetDistance * Math.Sin(m_targetAngle);
            Position.X = p.X + m_cameraDistance * Math.Cos(m_cameraAngle);
            Position.Z = p.Y + m_cameraDistance * Math.Sin(m_cameraAngle);
        }
        /// <summary>
        /// Orbits Position around a fixed Target in the XZ plane, keeping their horizontal
        /// distance.
        /// </summary>
        public void RevolveAroundYAxis(float amt)
        {
            Vector2 position = new Vector2(Position.X, Position.Z);
            Vector2 target = new Vector2(Target.X, Target.Z);
            float distance = Vector2.Distance(target, position);
            float angle = Math.AngleBetweenPoints(target, position);
            angle += amt;
            Position.X = Target.X + Math.Cos(angle) * distance;
            Position.Z = Target.Z + Math.Sin(angle) * distance;
        }
        /// <summary>
        /// Same as the unclamped overload, but the new angle is normalized and then held between
        /// min and max.
        /// </summary>
        public void RevolveAroundYAxis(float amt, float min, float max)
        {
            Vector2 position = new Vector2(Position.X, Position.Z);
            Vector2 target = new Vector2(Target.X, Target.Z);
            float distance = Vector2.Distance(target, position);
            float angle = Math.AngleBetweenPoints(target, position);
            angle = Math.Clamp(Math.NormalizeAngle(angle + amt), min, max);
            Position.X = Target.X + Math.Cos(angle) * distance;
            Position.Z = Target.Z + Math.Sin(angle) * distance;
        }
        /// <summary>
        /// Orbits Position around Target in the ZY plane, changing height and depth while X stays
        /// fixed.
        /// </summary>
        public void RevolveAroundXAxis(float amt)
        {
            Vector2 position = new Vector2(Position.Z, Position.Y);
            Vector2 target = new Vector2(Target.Z, Target.Y);
            float distance = Vector2.Distance(target, position);
            float angle = Math.AngleBetweenPoints(target, position);
            angle += amt;
            Position.Z = Target.Z + Math.Cos(angle) * distance;
            Position.Y = Target.Y + Math.Sin(angle) * distance;
        }
        /// <summary>
        /// Turns in place: Target swings around a fixed Position in the XZ plane.
        /// </summary>
        public void RotateAroundYAxis(float amt)
        {
            Vector2 position = new Vector2(Position.X, Position.Z);
            Vector2 target = new Vector2(Target.X, Target.Z);
            float distance = Vector2.Distance(position, target);
            float angle = Math.AngleBetweenPoints(position, target);
            angle += amt;
            Target.X = Position.X + Math.Cos(angle) * distance;
            Target.Z = Position.Z + Math.Sin(angle) * distance;
        }
        /// <summary>
        /// Tilts in place: Target swings around Position in the ZY plane.
        /// </summary>
        public void RotateAroundXAxis(float amt)
        {
            Vector2 position = new Vector2(Position.Z, Position.Y);
            Vector2 target = new Vector2(Target.Z, Target.Y);
            float distance = Vector2.Distance(position, target);
            float angle = Math.AngleBetweenPoints(position, target);
            angle += amt;
            Target.Z = Position.Z + Math.Cos(angle) * distance;
            Target.Y = Position.Y + Math.Sin(angle) * distance;
        }
        public void SetFromLocator(Matrix locator)
        {
            // Stopping first prevents pending easing from dragging the camera away from the
            // locator.
            Stop();
            this.Position.X = locator.M41;
            this.Position.Y = locator.M42;
            this.Position.Z = locator.M43;
            Vector3 p = new Vector3() {X = 0, Y = 0, Z = -1 }; // -1 == forward facing in XNA
            // Target ends one locator-forward step from the locator's translation.
            Target = Vector3.Transform(p, locator);
        }
        public Matrix ViewMatrix()
        {
            // The cross product with world up gives a side vector, and crossing that with the view
            // direction yields an up vector perpendicular to the view.
            Vector3 zAxis = Vector3.Normalize(Vector3.Subtract(Target, Position));
            Vector3 x0 = Vector3.Cross(zAxis, new Vector3(0, 1, 0));
            Vector3 yAxis = Vector3.Cross(x0, zAxis);
            return Matrix.CreateLookAt(this.Position, this.Target, yAxis);
        }
    }
}
