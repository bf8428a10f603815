using System.Xml.Serialization;
using Noodles;
using Noodles.Game;
using Noodles.Collections;
using Noodles.IO;
using Noodles.Input;
using Noodles.N3D;
using Noodles.Rendering;

using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;

using ShuffleBowling.Game.Props;

namespace ShuffleBowling.Game
{
	/// <summary>
	/// Shared part of every game mode: the physics space with the table and room collision, the
	/// props, the puck and its flick input, the camera, turn states, levels, saving and drawing.
	/// The modes set Mode and the first State in their constructors and build on Initialize.
	/// </summary>
	public abstract class BaseGame
	{
		public delegate void GameEvent();
		public delegate void PuckFlickedEvent(float percentPower);
		public delegate void GameStateChangedEvent(GameState previousState, GameState newState);
		public delegate void PlayerScoreEvent(int playerId, int value);

		public event GameEvent GameFinished;
		public event GameEvent GameReset;
		public event GameEvent GamePaused;
		public event GameEvent GameUnpaused;
		public event PuckFlickedEvent PuckFlicked;
		public event GameStateChangedEvent GameStateChanged;
		public event PlayerScoreEvent PlayerScore;

		protected enum CameraConstraints
		{
			Aiming
		}

		/// <summary>
		/// Scales the finger's speed on the table into the puck's launch speed; replays also run at
		/// this speed.
		/// </summary>
		protected const float FLICK_GESTURE_COMPENSATION = 0.5f;
		/// <summary>
		/// The launch strip: the last 8 units at the front of the table.
		/// </summary>
		protected const float FLICK_ZONE_LENGTH = 8.0f;
		/// <summary>
		/// A press within this distance of the puck (on the table) picks it up.
		/// </summary>
		private const float PUCK_TOUCH_RADIUS = 1.5f;
		/// <summary>
		/// A release slower than this only puts the puck down.
		/// </summary>
		private const float MIN_FLICK_VELOCITY = 1.0f;
		private const float PUCK_START_DISTANCE = 4.0f;
		private const float CAMERA_REVOLVE_SPEED = 0.005f;
		private const float GRAVITY = -9.81f;
		/// <summary>
		/// Skip simulates frames of this length, at most this many, until the shot is over.
		/// </summary>
		private const int SKIP_FRAME_TIME = 33;
		private const int MAX_SKIP_FRAMES = 1000;
		private const string SAVE_FILE = "savegame.xml";

		/// <summary>
		/// The props the editor can place.
		/// </summary>
		public static string[] PropNames = new string[]
		{
			"bumper_45", "bumper_SM", "bumper_LG", "bumper_XL", "Stopper_SM", "Stopper_LG",
			"mole", "pusher_SM", "pusher_LG", "dropwall", "raisewall", "coin",
			"zone1", "zone1_sm", "zone2", "zone2_sm", "zone3", "zone3_sm"
		};

		protected static Dictionary<string, N3DModel> Models;

		private StaticProp m_tableCollision;
		private StaticProp m_roomCollision;
		private int m_puckTouchId = -1;
		private Vector3 m_flickVelocity;

		protected TouchDevice touchInput;
		protected bool m_isPaused;
		protected bool m_soundEnabled;
		protected CollisionGroup m_puckGroup;

		public GameMode Mode { get; protected set; }
		private GameState m_state;
		/// <summary>
		/// Setting the state directly also clears any pending change.
		/// </summary>
		public GameState State
		{
			get { return m_state; }
			set { m_state = value; NextState = value; }
		}
		/// <summary>
		/// Applied at the start of the next OnUpdate when it differs from State.
		/// </summary>
		protected GameState NextState { get; set; }
		public bool IsReady { get; set; }
		public bool Enabled { get; set; }
		protected bool PhysicsEnabled { get; set; }
		public int Score { get; protected set; }
		public string LoadedConfig { get; protected set; }
		/// <summary>
		/// Seconds of simulated time since the last reset.
		/// </summary>
		public float ElapsedTime { get; private set; }
		public Space Space { get; private set; }
		public List<Prop> Props { get; private set; }
		protected internal Puck ActivePuck { get; protected set; }
		protected N3DModel Decals { get; set; }
		public Camera CurrentCamera { get; private set; }
		protected float MaxFlickVelocity { get; set; }

		public float TableSurfaceY { get; private set; }
		public float TableFrontZ { get; private set; }
		public float TableBackZ { get; private set; }
		public float TableWidth { get; private set; }
		public float TableLength { get; private set; }

		/// <summary>
		/// Runs on the shell's loading thread, after the pin and puck models exist.
		/// </summary>
		public static void LoadContent()
		{
			Models = new Dictionary<string, N3DModel>();
			Models.Add("pin", BowlingShell.PinModel);
			Models.Add("puck", BowlingShell.PuckModel);
			Models.Add("table_collision", N3DModel.Create("Models/table_collision"));
			Models.Add("room_collision", N3DModel.Create("Models/room_collision"));
		}

		protected BaseGame(BowlingShell shell)
		{
			MaxFlickVelocity = 42.0f;
		}

		// ==== Lifecycle ====

		/// <summary>
		/// Builds the world: the space, the table and room collision, the camera and the table
		/// measurements, taken from the table model's bounds.
		/// </summary>
		public virtual void Initialize()
		{
			Space = new Space();
			Space.ForceUpdater.Gravity = new Microsoft.Xna.Framework.Vector3(0f, GRAVITY, 0f);
			Props = new List<Prop>();
			CurrentCamera = new Camera();
			touchInput = InputManager.GetTouchInput();
			m_puckGroup = new CollisionGroup();

			BoundingBox table = BowlingShell.TableSurface.GetBoundingBox();
			TableSurfaceY = table.Max.Y;
			TableFrontZ = table.Max.Z;
			TableBackZ = table.Min.Z;
			TableWidth = table.Max.X - table.Min.X;
			TableLength = TableFrontZ - TableBackZ;

			m_tableCollision = new StaticProp("table_collision", Models["table_collision"], Vector3.Zero);
			m_tableCollision.Parent = this;
			m_tableCollision.AddToSpace(Space);
			m_roomCollision = new StaticProp("room_collision", Models["room_collision"], Vector3.Zero);
			m_roomCollision.Parent = this;
			m_roomCollision.AddToSpace(Space);

			Enabled = true;
			PhysicsEnabled = true;
			m_soundEnabled = true;
		}

		public abstract void NewGame();

		/// <summary>
		/// Starts the loaded game from its first turn and saves it, so Continue finds it.
		/// </summary>
		public void StartNewGame()
		{
			m_isPaused = false;
			ResetScore();
			Reset(true);
			SaveState();
			Analytics.GameStarted(Mode.ToString());
		}

		public void Destroy()
		{
			for (int i = 0; i < Props.Count(); ++i)
			{
				DestroyProp(Props[i]);
			}
			Props.Clear();
			if (ActivePuck != null)
			{
				DestroyProp(ActivePuck);
			}
			DestroyProp(m_tableCollision);
			DestroyProp(m_roomCollision);
		}

		public virtual void Reset(bool resetAll)
		{
			// Enabled props are put back in the space and shown, disabled ones (knocked down,
			// collected, cleaned up) are taken out and hidden.
			for (int i = 0; i < Props.Count(); ++i)
			{
				Prop prop = Props[i];
				if (resetAll)
				{
					prop.Enabled = true;
				}
				prop.Reset();
				if (prop.Enabled)
				{
					prop.AddToSpace(Space);
					prop.Show();
				}
				else
				{
					prop.RemoveFromSpace();
					prop.Hide();
				}
			}

			if (ActivePuck != null)
			{
				ActivePuck.Enabled = true;
				ActivePuck.Reset();
				ActivePuck.AddToSpace(Space);
				ActivePuck.Show();
			}

			m_puckTouchId = -1;
			ElapsedTime = 0;

			if (GameReset != null)
			{
				GameReset();
			}
		}

		public virtual void ResetScore()
		{
			Score = 0;
		}

		/// <summary>
		/// Removes every prop; used before a level or a saved game is loaded.
		/// </summary>
		public virtual void Clear()
		{
			for (int i = 0; i < Props.Count(); ++i)
			{
				DestroyProp(Props[i]);
			}
			Props.Clear();
		}

		public abstract bool IsAiming();

		public virtual bool IsPhysicsSimulating()
		{
			return false;
		}

		public abstract void HandleInput(GameTime gameTime);

		public void Pause()
		{
			m_isPaused = true;
			if (GamePaused != null)
			{
				GamePaused();
			}
		}

		public void Unpause()
		{
			m_isPaused = false;
			if (GameUnpaused != null)
			{
				GameUnpaused();
			}
		}

		public bool IsPaused()
		{
			return m_isPaused;
		}

		// ==== Update and drawing ====

		/// <summary>
		/// The shell calls this from the moment the game is created, while the loading screen is
		/// still building it on its thread; nothing moves until the game is ready.
		/// </summary>
		public virtual void Update(GameTime gameTime)
		{
			if (!IsReady || m_isPaused)
			{
				return;
			}

			UpdatePhysics(gameTime.ElapsedGameTime() / 1000.0f);

			BowlingShell.UpdateSky(gameTime);
			BowlingShell.UpdateAvatars(gameTime);
			CurrentCamera.Update(gameTime);
			N3DActor.UpdateActors(gameTime);

			OnUpdate(gameTime);
		}

		/// <summary>
		/// Moves the props' own motion (moles, pushers, the puck's inertia) on to the new elapsed
		/// time, then steps the space.
		/// </summary>
		private void UpdatePhysics(float dt)
		{
			if (!PhysicsEnabled)
			{
				return;
			}

			ElapsedTime += dt;

			if (ActivePuck != null && !Props.Contains(ActivePuck))
			{
				ActivePuck.OnBeforeUpdated();
			}
			for (int i = 0; i < Props.Count(); ++i)
			{
				Prop prop = Props[i];
				if (prop is Puck)
				{
					((Puck)prop).OnBeforeUpdated();
				}
				else
				{
					prop.SpaceUpdated();
				}
			}

			Space.Update(dt);
		}

		/// <summary>
		/// The base part applies a pending state change; the modes call it first.
		/// </summary>
		protected virtual void OnUpdate(GameTime gameTime)
		{
			if (NextState != m_state)
			{
				GameState previousState = m_state;
				m_state = NextState;

				OnStateChanged(previousState, m_state);
				if (GameStateChanged != null)
				{
					GameStateChanged(previousState, m_state);
				}
			}
		}

		protected virtual void OnStateChanged(GameState prevState, GameState newState)
		{
		}

		public virtual void Render(Graphics graphics, GameTime gameTime)
		{
			Renderer.Begin(null);
			Renderer.SetView(CurrentCamera.ViewMatrix());
			Renderer.SetProjection(Noodles.Math.ToRadians(45.0f), BowlingShell.AspectRatio(), 0.1f, 1000.0f);

			RenderScene(graphics, gameTime);

			Renderer.End();
		}

		/// <summary>
		/// Draws the 3D scene; the renderer is still open when this returns.
		/// </summary>
		protected virtual void RenderScene(Graphics graphics, GameTime gameTime)
		{
			Renderer.DrawModel(BowlingShell.SkyModel, null, Matrix.CreateIdentity());
			Renderer.DrawTranslucentModel(BowlingShell.SkyModel, null, Matrix.CreateIdentity());

			Renderer.DrawModel(BowlingShell.TableSurface, null, Matrix.CreateIdentity());
			if (Decals != null)
			{
				Renderer.DrawModel(Decals, null, Matrix.CreateIdentity());
				Renderer.DrawTranslucentModel(Decals, null, Matrix.CreateIdentity());
			}

			// the room, the props and the puck are actors
			N3DActor.RenderActors(gameTime);
			BowlingShell.RenderAvatars(gameTime);

			N3DActor.SortActors(CurrentCamera.Position);
			N3DActor.RenderTranslucentActors(gameTime);
		}

		// ==== Puck and camera ====

		protected Puck CreateNewPuck()
		{
			return CreateNewPuck(-1);
		}

		/// <summary>
		/// A new puck resting at the middle of the launch strip, in the space but not in Props.
		/// </summary>
		protected Puck CreateNewPuck(int playerId)
		{
			Vector3 position = new Vector3(0, TableSurfaceY, TableFrontZ - PUCK_START_DISTANCE);
			Puck puck = new Puck("puck", Models["puck"], position, 0.0f);
			// The body's centre sits 0.3 of the height above the bottom of its lifted shape.
			position.Y = TableSurfaceY + puck.Height * 0.3f;
			puck.Position = position;
			puck.StartingPosition = position;
			puck.TempPosition = position;
			puck.Parent = this;
			puck.PlayerId = playerId;
			puck.AddToSpace(Space);
			return puck;
		}

		/// <summary>
		/// A press near the active puck picks it up; dragging moves it across the launch strip, and
		/// letting go (or leaving the strip) throws it with the finger's speed on the table, scaled
		/// by the "flick_scale" setting and capped at MaxFlickVelocity. Returns true while the
		/// touch belongs to the puck.
		/// </summary>
		protected bool HandlePuckInput(GameTime gameTime)
		{
			TouchCollection touches = touchInput.GetState();
			if (touches.Count() == 0 || ActivePuck == null)
			{
				return false;
			}

			TouchLocation touch = touches.Get(0);
			Vector3 point;
			ProjectScreenToTable(touch.X, touch.Y, out point);

			if (touch.Id != m_puckTouchId)
			{
				if (touch.State != TouchState.Pressed)
				{
					return false;
				}
				Vector3 puckPosition = ActivePuck.Position;
				float dx = point.X - puckPosition.X;
				float dz = point.Z - puckPosition.Z;
				if (dx * dx + dz * dz > PUCK_TOUCH_RADIUS * PUCK_TOUCH_RADIUS)
				{
					return false;
				}
				m_puckTouchId = touch.Id;
				m_flickVelocity = Vector3.Zero;
				return true;
			}

			float dt = gameTime.ElapsedGameTime() / 1000.0f;
			if (touch.State == TouchState.Moved && dt > 0)
			{
				// the finger's speed on the table, smoothed over the last frames
				Vector3 previous;
				ProjectScreenToTable(touch.PreviousX, touch.PreviousY, out previous);
				m_flickVelocity.X = m_flickVelocity.X * 0.5f + (point.X - previous.X) / dt * 0.5f;
				m_flickVelocity.Z = m_flickVelocity.Z * 0.5f + (point.Z - previous.Z) / dt * 0.5f;
			}

			bool leftStrip = point.Z < TableFrontZ - FLICK_ZONE_LENGTH;
			if (touch.State != TouchState.Released && !leftStrip)
			{
				BoundingBox bounds = ActivePuck.Model.GetBoundingBox();
				float radius = (bounds.Max.X - bounds.Min.X) / 2.0f;
				Vector3 position = ActivePuck.StartingPosition;
				position.X = Noodles.Math.Clamp(point.X, radius - TableWidth / 2.0f, TableWidth / 2.0f - radius);
				position.Z = Noodles.Math.Clamp(point.Z, TableFrontZ - FLICK_ZONE_LENGTH, TableFrontZ - radius);
				ActivePuck.Position = position;
				ActivePuck.Velocity = Vector3.Zero;
				return true;
			}

			m_puckTouchId = -1;

			float scale = FLICK_GESTURE_COMPENSATION * PersistentSettings.GetInt("flick_scale") / 100.0f;
			Vector3 velocity = new Vector3(m_flickVelocity.X * scale, 0, m_flickVelocity.Z * scale);
			float speed = velocity.Length();
			if (velocity.Z >= 0 || speed < MIN_FLICK_VELOCITY)
			{
				// not thrown forward: the puck stays where it was put down
				return true;
			}
			if (speed > MaxFlickVelocity)
			{
				velocity = Vector3.Multiply(velocity, MaxFlickVelocity / speed);
				speed = MaxFlickVelocity;
			}

			ActivePuck.Velocity = velocity;
			PlaySound("puck_slide", speed / MaxFlickVelocity);

			if (PuckFlicked != null)
			{
				PuckFlicked(speed / MaxFlickVelocity * 100.0f);
			}
			OnPuckFlicked();
			return true;
		}

		protected abstract void OnPuckFlicked();

		/// <summary>
		/// A sideways drag turns the aiming camera around its pivot, within the range ResetCamera
		/// gives.
		/// </summary>
		protected void HandleCameraInput(GameTime gameTime, CameraConstraints constraints)
		{
			TouchCollection touches = touchInput.GetState();
			if (touches.Count() == 0)
			{
				return;
			}

			TouchLocation touch = touches.Get(0);
			if (touch.State == TouchState.Moved)
			{
				CurrentCamera.RevolveAroundPivot((touch.X - touch.PreviousX) * CAMERA_REVOLVE_SPEED);
			}
		}

		/// <summary>
		/// The aiming view: behind the puck's start, looking down the table.
		/// </summary>
		public void ResetCamera()
		{
			Vector3 pivot = new Vector3(0, TableSurfaceY, TableFrontZ - PUCK_START_DISTANCE);
			if (ActivePuck != null)
			{
				pivot = ActivePuck.StartingPosition;
				pivot.Y = TableSurfaceY;
			}

			CurrentCamera.Stop();
			CurrentCamera.Detach();
			CurrentCamera.SetPivotPoint(pivot, Noodles.Math.PI * 1.5f, 10.0f, Noodles.Math.PI * 0.5f, 6.0f, Noodles.Math.PI / 8.0f);
			CurrentCamera.Position.Y = TableSurfaceY + 3.5f;
			CurrentCamera.Target.Y = TableSurfaceY;
		}

		/// <summary>
		/// A view from above the front of the table, which the gameplay menu's slider moves along
		/// the table and turns around the Y axis.
		/// </summary>
		public void SetFreeCamera()
		{
			CurrentCamera.Stop();
			CurrentCamera.Detach();
			CurrentCamera.Target = new Vector3(0, TableSurfaceY, TableFrontZ - 5.8f);
			CurrentCamera.Position = new Vector3(0, TableSurfaceY + 8.0f, TableFrontZ + 4.0f);
		}

		/// <summary>
		/// Where the ray through a screen point meets the plane of the table surface. Returns
		/// whether that point lies on the table.
		/// </summary>
		public bool ProjectScreenToTable(float screenX, float screenY, out Vector3 tablePoint)
		{
			Ray ray = Renderer.GetRay(new Vector2(screenX, screenY));
			tablePoint = Vector3.Zero;
			if (ray.Direction.Y >= 0)
			{
				return false;
			}

			float t = (TableSurfaceY - ray.Position.Y) / ray.Direction.Y;
			tablePoint = Vector3.Add(ray.Position, Vector3.Multiply(ray.Direction, t));
			tablePoint.Y = TableSurfaceY;

			return tablePoint.X >= -TableWidth / 2.0f && tablePoint.X <= TableWidth / 2.0f &&
				tablePoint.Z >= TableBackZ && tablePoint.Z <= TableFrontZ;
		}

		/// <summary>
		/// Sets the friction of the table top for the mode.
		/// </summary>
		protected void SetTableFriction(float kinetic, float @static)
		{
			m_tableCollision.KineticFriction = kinetic;
			m_tableCollision.StaticFriction = @static;
		}

		// ==== Props ====

		protected void LoadModel(string name)
		{
			if (!Models.ContainsKey(name))
			{
				Models.Add(name, N3DModel.Create("Models/" + name));
			}
		}

		/// <summary>
		/// A new prop of the class its name gives, added to Props but not yet to the space.
		/// </summary>
		public Prop CreateProp(string name)
		{
			Prop prop;
			switch (name)
			{
				case "pin":
					prop = new Pin(name, Models["pin"], Vector3.Zero);
					break;
				case "puck":
					prop = new Puck(name, Models["puck"], Vector3.Zero, 0.0f);
					break;
				case "coin":
					prop = new Coin(name);
					((Coin)prop).CoinCollected += OnCoinCollected;
					break;
				case "mole":
					prop = new Mole(name);
					break;
				case "pusher_SM":
				case "pusher_LG":
					prop = new Pusher(name);
					break;
				case "dropwall":
					prop = new DropWall(name);
					break;
				case "raisewall":
					prop = new RaiseWall(name);
					break;
				case "zone1":
				case "zone1_sm":
				case "zone2":
				case "zone2_sm":
				case "zone3":
				case "zone3_sm":
					prop = new GoalZone(name);
					break;
				default:
					prop = new StaticProp(name);
					break;
			}

			prop.Parent = this;
			Props.Add(prop);
			OnPropAdded(prop);
			return prop;
		}

		/// <summary>
		/// Takes the prop out of the space and the scene; it stays in Props.
		/// </summary>
		protected void DestroyProp(Prop prop)
		{
			prop.Dispose();
			N3DActor.RemoveActor(prop);
		}

		protected virtual void OnPropAdded(Prop prop)
		{
		}

		protected virtual void OnCoinCollected(Coin coin)
		{
		}

		public virtual void OnPinCollided(Prop prop, Prop other, float force)
		{
		}

		/// <summary>
		/// Plays the puck's impact sound for what it hit, louder for harder hits.
		/// </summary>
		public virtual void OnPuckCollided(Puck puck, Prop prop, float force)
		{
			float volume = Noodles.Math.Min(force, 10.0f) / 10.0f;
			switch (prop.Name)
			{
				case "coin":
					break;
				case "puck":
					PlaySound("puck_puck", volume);
					break;
				case "Stopper_SM":
				case "Stopper_LG":
					PlaySound("puck_stopper", volume);
					break;
				case "table_collision":
				case "room_collision":
					PlaySound("bounce", volume);
					break;
				default:
					PlaySound("puck_bumper", volume);
					break;
			}
		}

		// ==== Levels ====

		/// <summary>
		/// Loads a challenge level "page-level" (e.g. "1-4") from Content/Levels/&lt;name&gt;.png,
		/// a PNG carrying the level in its table chunk.
		/// </summary>
		public void LoadConfig(string name)
		{
			LoadedConfig = name;

			Stream stream = FileStream.OpenResource("Levels/" + name + ".png");
			TableConfig config;
			TableConfig.TryLoadConfig(stream, out config);
			stream.Dispose();

			ApplyConfig(config);
		}

		/// <summary>
		/// Loads an editor level from storage: "&lt;path&gt;.xml" as the editor saves it, or else
		/// "&lt;path&gt;.png".
		/// </summary>
		public void LoadConfigFromPersistentStorage(string path)
		{
			LoadedConfig = path;

			TableConfig config;
			if (PersistentStorage.FileExists(path + ".xml"))
			{
				FileStream stream = PersistentStorage.GetFileStream(path + ".xml", FileMode.Open);
				XmlSerializer serializer = new XmlSerializer(typeof(TableConfig));
				config = serializer.Deserialize(stream.BaseStream()) as TableConfig;
				stream.Dispose();
			}
			else
			{
				TableConfig.TryLoadConfig(path + ".png", out config);
			}

			ApplyConfig(config);
		}

		private void ApplyConfig(TableConfig config)
		{
			Clear();
			for (int i = 0; i < config.Props.Count; ++i)
			{
				PropConfig propConfig = config.Props[i];
				Prop prop = CreateProp(propConfig.Name);
				prop.Rotation = propConfig.R;
				prop.ResetOrientation();

				Vector3 position = new Vector3(propConfig.X, propConfig.Y, propConfig.Z);
				prop.Position = position;
				prop.StartingPosition = position;
				prop.TempPosition = position;
				prop.AddToSpace(Space);
			}
		}

		// ==== Saving ====

		/// <summary>
		/// Writes the game to storage and marks it for Continue. Practice and editor games are
		/// never saved.
		/// </summary>
		protected void SaveState()
		{
			if (Mode == GameMode.Practice || Mode == GameMode.Editor)
			{
				return;
			}

			SavedGameData data = new SavedGameData();
			data.Name = LoadedConfig;
			data.State = State;
			for (int i = 0; i < Props.Count(); ++i)
			{
				Prop prop = Props[i];
				Vector3 position = prop.Position;
				Vector3 start = prop.StartingPosition;
				data.Props.Add(new PropState()
				{
					Name = prop.Name,
					X = position.X, Y = position.Y, Z = position.Z,
					StartX = start.X, StartY = start.Y, StartZ = start.Z,
					Rotation = prop.Rotation,
					Enabled = prop.Enabled,
					PlayerId = prop.PlayerId,
					Value = prop.GetSaveStateValue()
				});
			}

			Dictionary<string, string> settings = new Dictionary<string, string>();
			OnSaveState(settings);
			foreach (System.Collections.Generic.KeyValuePair<string, string> setting in settings)
			{
				data.Values.Add(new KeyValue() { Key = setting.Key, Value = setting.Value });
			}

			FileStream stream = PersistentStorage.GetFileStream(SAVE_FILE, FileMode.Create);
			XmlSerializer serializer = new XmlSerializer(typeof(SavedGameData));
			serializer.Serialize(stream.BaseStream(), data);
			stream.Dispose();

			PersistentSettings.SetBool("saved_game", true);
			PersistentSettings.SetInt32("saved_game_mode", (int)Mode);
			PersistentSettings.Syncronize();
		}

		/// <summary>
		/// Restores the saved game: its level name, its props, then the mode's own values.
		/// </summary>
		public void LoadState()
		{
			FileStream stream = PersistentStorage.GetFileStream(SAVE_FILE, FileMode.Open);
			XmlSerializer serializer = new XmlSerializer(typeof(SavedGameData));
			SavedGameData data = serializer.Deserialize(stream.BaseStream()) as SavedGameData;
			stream.Dispose();

			Clear();
			LoadedConfig = data.Name;

			for (int i = 0; i < data.Props.Count; ++i)
			{
				PropState state = data.Props[i];
				Prop prop = CreateProp(state.Name);
				prop.Rotation = state.Rotation;
				prop.ResetOrientation();

				Vector3 position = new Vector3(state.X, state.Y, state.Z);
				prop.Position = position;
				prop.StartingPosition = new Vector3(state.StartX, state.StartY, state.StartZ);
				prop.TempPosition = position;
				prop.Enabled = state.Enabled;
				prop.PlayerId = state.PlayerId;
				prop.ApplySaveStateValue(state.Value);
				prop.AddToSpace(Space);
			}

			Dictionary<string, string> settings = new Dictionary<string, string>();
			for (int i = 0; i < data.Values.Count; ++i)
			{
				settings.Add(data.Values[i].Key, data.Values[i].Value);
			}
			OnLoadState(settings);
		}

		/// <summary>
		/// Saves now if the game is between turns (the app is being suspended); in the middle of a
		/// shot the save from the last turn stays.
		/// </summary>
		public void ForceSave()
		{
			if (State == GameState.Aiming || State == GameState.Ready)
			{
				SaveState();
			}
		}

		protected virtual void OnSaveState(Dictionary<string, string> settings)
		{
		}

		protected virtual void OnLoadState(Dictionary<string, string> settings)
		{
		}

		// ==== Scoring and the end of the game ====

		protected void AddToScore(int value)
		{
			int playerId = (ActivePuck != null) ? ActivePuck.PlayerId : -1;
			Score += value;
			if (PlayerScore != null)
			{
				PlayerScore(playerId, value);
			}
			OnPlayerScore(playerId, value);
		}

		protected virtual void OnPlayerScore(int playerId, int value)
		{
		}

		/// <summary>
		/// Editor tests and practice earn no cash.
		/// </summary>
		protected void AwardCash(int amount)
		{
			if (Mode == GameMode.Editor || Mode == GameMode.Practice)
			{
				return;
			}
			BowlingShell.AwardCash(amount);
		}

		protected void PlaySound(string name, float volume)
		{
			PlaySound(name, volume, 0.0f);
		}

		protected void PlaySound(string name, float volume, float pitch)
		{
			if (m_soundEnabled)
			{
				BowlingShell.PlaySound(name, volume, pitch);
			}
		}

		/// <summary>
		/// Plays the rest of the shot at once: frames are simulated one after another until the
		/// mode leaves its simulation state.
		/// </summary>
		protected void Skip()
		{
			OnSkip();

			GameTime frameTime = new GameTime();
			frameTime.Update(new Microsoft.Xna.Framework.GameTime(System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(SKIP_FRAME_TIME)));
			for (int i = 0; i < MAX_SKIP_FRAMES && IsPhysicsSimulating(); ++i)
			{
				UpdatePhysics(SKIP_FRAME_TIME / 1000.0f);
				CurrentCamera.Update(frameTime);
				N3DActor.UpdateActors(frameTime);
				OnUpdate(frameTime);
			}
		}

		protected virtual void OnSkip()
		{
		}

		/// <summary>
		/// Ends the game: the save is dropped so Continue no longer offers it, the mode gives its
		/// rewards, and the game goes to no state so it does not finish twice.
		/// </summary>
		protected void FinishGame()
		{
			if (Mode != GameMode.Practice && Mode != GameMode.Editor)
			{
				PersistentSettings.SetBool("saved_game", false);
				PersistentSettings.Syncronize();
			}
			NextState = GameState.None;

			OnGameFinished();
			Analytics.GameEnded(Mode.ToString());

			if (GameFinished != null)
			{
				GameFinished();
			}
		}

		protected virtual void OnGameFinished()
		{
		}
	}
}
