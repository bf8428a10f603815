/*
 * Runs the game shell: it sets up the screen, localized text, saved preferences and settings, then
 * loads models, sounds and store data on a background thread and drives a small state machine that
 * switches between menu and active game. Update moves from Initialize (create the menu, show
 * "splash") to Running; BeginLoadingContent switches to Loading, where each frame polls the loader
 * thread until it finishes, then hands off to the menu's own content load. Much of the game's
 * shared state lives in static members: models, avatars, config parameters, the selected mode and
 * the current game object, which CreateGame builds from Mode and DestroyGame tears down. Theme and
 * sound helpers read PersistentSettings keys written by ResetPrefs.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.GamerServices;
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
using Microsoft.Advertising.Mobile.Xna;
using System.Windows;
using System.Globalization;
using System.Xml.Serialization;
using System.Threading;
using System.Xml.Linq;
using ShuffleBowling.Game;

namespace ShuffleBowling
{
    /// <summary>
    /// Works as a singleton: the constructor stores itself in m_instance, and static helpers such
    /// as IsLoaded, AwardCash, CreateGame and Quit reach instance state through it, so they need
    /// the shell to exist first.
    /// </summary>
    public class BowlingShell : NoodlesGame
    {
        /// <summary>
        /// Three lifetime best-score leaderboards, told apart only by the second argument (0, 1 and
        /// 2).
        /// </summary>
        public static readonly LeaderboardIdentity LeaderboardBowling = LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, 0);
        public static readonly LeaderboardIdentity LeaderboardShuffle = LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, 1);
        public static readonly LeaderboardIdentity LeaderboardChallenge = LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, 2);
        public enum ShellState { Initialize, Loading, Running };
        /// <summary>
        /// Upper bound enforced by AwardCash; there is no lower bound.
        /// </summary>
        public const int MAX_CASH_AMOUNT = 100000;
        public static readonly string ApplicationVersion = "1.3.0.0";

        /// <summary>
        /// Set by Deactivate or Reactivate, cleared by Start, and passed to analytics when the app
        /// closes.
        /// </summary>
        private bool m_wasDeactivated;
        private float m_memoryUsageTimer;
        /// <summary>
        /// Accumulated horizontal sky scroll, carried across frames by UpdateSky and kept below its
        /// wrap value.
        /// </summary>
        private static float m_skyOffset = 0.0f;
        private int m_screenWidth;
        private int m_screenHeight;
        private static float m_aspectRatio;
        private bool m_isLoaded;
        private static Graphics m_graphics;
        private BowlingMenuSystem m_menu;
        private static BaseGame m_game;
        private static BowlingShell m_instance;
        private FontObject m_font;
        private float m_update_Fps;
        /// <summary>
        /// Non-null only while content is loading; Update drops the reference once the thread has
        /// been joined.
        /// </summary>
        private Thread m_loadingThread;
        /// <summary>
        /// Null until LoadContent runs, so GetParameterAsFloat and GetParameterAsString must not be
        /// called before then.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> m_configParameters;

        public BowlingShell(string applicationName)
            : base(applicationName)
        {
            m_instance = this;
        }

        public static BowlingShell Instance()
        {
            return m_instance;
        }

        public static Graphics GetGraphics()
        {
            return m_graphics;
        }


        public static int CurrentChallengeLevel;
        public static int CurrentChallengePage;
        public static N3DActorObject Environment;
        public static N3DModel TableSurface;
        public static N3DModel SkyModel;
        public static N3DModel PinModel;
        public static N3DModel PuckModel;
        public static GameMode Mode;

        public static AvatarProp MyAvatar { get; private set; }
        public static List<AvatarProp> Avatars { get; private set; }
        public static Color AccentColor { get; private set; }
        public static float TotalMemory { get; private set; }
        public static float CurrentMemory { get; private set; }
        public static float PeakMemory { get; private set; }

        public static Dictionary<string, string> TitleSpecficSettings { get; private set; }
        public static ShuffleBowling.Menu.StoreData StoreData { get; private set; }

        /// <summary>
        /// Starts at Initialize (the enum default); Update and BeginLoadingContent are the only
        /// shown code that changes it.
        /// </summary>
        public ShellState State;

        public override bool Initialize()
        {
            AudioManager.SetNumberOfCategories(2);
            Analytics.Initialize();

            // The phone accent colour is converted from 0-255 byte channels to 0-1 floats, so a
            // channel of 255 becomes 1.0 and 51 becomes 0.2.
            System.Windows.Media.Color accent = (System.Windows.Media.Color)(Application.Current.Resources["PhoneAccentColor"]);
            AccentColor = new Color(accent.R / 255.0f, accent.G / 255.0f, accent.B / 255.0f, accent.A / 255.0f);

            Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
      
            // Each axis is clamped on its own, so a 720x1280 screen becomes 480x800, which gives
            // an aspect ratio of 480/800 = 0.6.
            m_screenWidth = Noodles.Math.Min(base.ScreenWidth(), 480);
            m_screenHeight = Noodles.Math.Min(base.ScreenHeight(), 800);
            SetScreenSize(m_screenWidth, m_screenHeight);

            SetTargetFPS(30);

            m_aspectRatio = (float)m_screenWidth / (float)m_screenHeight;
            m_graphics = Graphics.Create(m_screenWidth, m_screenHeight);

            m_font = FontManager.CreateFontObject("Segoe WP", 12);

            N3DPODModelUnits.SetUnits(0.1f);

            System.Collections.Generic.Dictionary<string, string> loc = ContentManager.LoadLocalizedAsset<System.Collections.Generic.Dictionary<string, string>>("Text/Strings");

            // The localized dictionary is copied entry by entry into Text; because the source is
            // itself a dictionary, Add cannot meet a duplicate key.
            Text = new Dictionary<string,string>();
            foreach (string key in loc.Keys)
            {
                Text.Add(key, loc[key]);
            }
            // Defaults are written only on first run or after the settings store is emptied, since
            // ResetPrefs sets is_initialized to true.
            if (PersistentSettings.GetBool("is_initialized") == false)
            {
                ResetPrefs();
            }

            WordWrapping.AddLineBreak('|');

            CurrentChallengePage = 0;

            // Read synchronously from the application package through XElement.Load, unlike
            // config.xml, which LoadContent reads from persistent storage.
            TitleSpecficSettings = LoadSettings("TitleSpecificSettings.xml");

            // config.xml is synchronized here, before the loading thread opens the same path in
            // persistent storage.
            CloudFile.Syncronize(@"Data/config.xml");
            return base.Initialize();
        }

        /// <summary>
        /// clears and sets default values for the game settings
        /// </summary>
        public static void ResetPrefs()
        {
            // Clear wipes every key, including values such as "cash" and "total_stars" that other
            // methods read, so a reset also zeroes progress.
            PersistentSettings.Clear();

            PersistentSettings.SetBool("puck_shape", true);
            PersistentSettings.SetInt32("flick_scale", 100);

            PersistentSettings.SetBool("is_initialized", true);
            PersistentSettings.SetBool("sound", true);
            
            // These four keys are the ones RefreshEnvironment reads to choose textures; an empty
            // or missing value falls back to the matching "_standard" texture.
            PersistentSettings.SetString("selected_puck", "puck_standard");
            PersistentSettings.SetString("selected_pins", "pins_standard");
            PersistentSettings.SetString("selected_table", "table_standard");
            PersistentSettings.SetString("selected_frame", "frame_standard");

            PersistentSettings.Syncronize();
        }

        /// <summary>
        /// LoadContent runs on a new thread while Update keeps processing the menu and checks each
        /// frame whether the thread has finished.
        /// </summary>
        public void BeginLoadingContent()
        {
            State = ShellState.Loading;
            m_loadingThread = new Thread(LoadContent);
            m_loadingThread.Start();
        }

        /// <summary>
        /// Rebuilds the avatar list from scratch with the local avatar at index 0, using the
        /// signed-in gamer for player one or a default AvatarProp when nobody is signed in.
        /// </summary>
        private void RefreshAvatars()
        {
            Avatars = new List<AvatarProp>();
            if (Gamer.SignedInGamers.Count == 0)
            {
                MyAvatar = new AvatarProp();
            }
            else
            {
                SignedInGamer gamer = Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One];
                MyAvatar = new AvatarProp(gamer);
            }

            Avatars.Insert(0, MyAvatar);

            // Needs Environment, which exists only after LoadContent has created the room actor;
            // that is why the Resume handler checks IsLoaded first. M41 and M43 are the X and Z
            // translation of the locator node, and Y is forced to 0.
            Matrix m = Environment.Model.GetNodeMatrix("avatar_locator");
            Avatars[0].Position = new Vector3(m.M41, 0, m.M43);
            Avatars[0].Facing = 0.0f;
        }

        /// <summary>
        /// Runs on the loading thread, and the order matters: config first, then the room actor
        /// before RefreshAvatars (which reads its "avatar_locator" node), and all four models
        /// before RefreshEnvironment replaces their textures.
        /// </summary>
        private void LoadContent()
        {
            m_configParameters = LoadSettingsFromStorage(@"Data/config.xml");

            Renderer.EnableLights(true);
            Environment = CreateActor("room");
            Renderer.SetLights(Environment.Model);

            RefreshAvatars();

            TableSurface = N3DModel.Create("Models/table");
            SkyModel = N3DModel.Create("Models/sky");
            PinModel = N3DModel.Create("Models/pin");
            PuckModel = N3DModel.Create("Models/puck");

            RefreshEnvironment();

            AudioManager.Load("Sound/button");
            AudioManager.Load("Sound/bounce");
            AudioManager.Load("Sound/coin_pickup");
            AudioManager.Load("Sound/puck_slide");
            AudioManager.Load("Sound/pin_pin");
            AudioManager.Load("Sound/puck_puck");
            AudioManager.Load("Sound/puck_puck");
            AudioManager.Load("Sound/puck_bumper");
            AudioManager.Load("Sound/puck_stopper");

            BaseGame.LoadContent();


            // preload the store data
            Stream stream = FileStream.OpenResource(@"Assets/shopdata.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(ShuffleBowling.Menu.StoreData));
            // The "as" cast leaves StoreData null if the deserialized object is not a StoreData.
            StoreData = serializer.Deserialize(stream.BaseStream()) as ShuffleBowling.Menu.StoreData;
            stream.Dispose();
        }

        public static bool IsLoaded()
        {
            return m_instance.m_isLoaded;
        }

        /// <summary>
        /// The current texture is unloaded before the replacement "Models/"+key is loaded; a null
        /// or empty key selects "table_standard". The other three ApplyTheme methods follow the
        /// same pattern for their own texture slot.
        /// </summary>
        public static void ApplyThemeToTable(string key)
        {
            ContentManager.Unload(TableSurface.GetTexture("table"));
            if (key == null || key.Length == 0)
            {
                key = "table_standard";
            }
            TableSurface.ReplaceTexture("table", "Models/" + key);
        }

        public static void ApplyThemeToFrame(string key)
        {
            ContentManager.Unload(Environment.Model.GetTexture("tableframe"));
            if (key == null || key.Length == 0)
            {
                key = "frame_standard";
            }
            Environment.Model.ReplaceTexture("tableframe", "Models/" + key);
        }

        public static void ApplyThemeToPuck(string key)
        {
            ContentManager.Unload(PuckModel.GetTexture("puck_texture"));
            if (key == null || key.Length == 0)
            {
                key = "puck_standard";
            }
            PuckModel.ReplaceTexture("puck_texture", "Models/" + key);
        }

        public static void ApplyThemeToPins(string key)
        {
            ContentManager.Unload(PinModel.GetTexture("pin_texture"));
            if (key == null || key.Length == 0)
            {
                key = "pins_standard";
            }
            PinModel.ReplaceTexture("pin_texture", "Models/" + key);
        }

        /// <summary>
        /// Reapplies all four saved texture choices; it needs Environment, PinModel, PuckModel and
        /// TableSurface to be created first.
        /// </summary>
        public static void RefreshEnvironment()
        {
            ApplyThemeToFrame(PersistentSettings.GetString("selected_frame"));
            ApplyThemeToPins(PersistentSettings.GetString("selected_pins"));
            ApplyThemeToPuck(PersistentSettings.GetString("selected_puck"));
            ApplyThemeToTable(PersistentSettings.GetString("selected_table"));
        }

        public static float AspectRatio()
        {
            return m_aspectRatio;
        }

        /// <summary>
        /// The offset grows by 2.2 per second, with elapsed time divided by 1000; at 33 ms per
        /// frame that adds about 0.0726 each frame.
        /// </summary>
        public static void UpdateSky(GameTime gameTime)
        {
            float skyWrap = 335.1609f;
            m_skyOffset += 2.2f * gameTime.ElapsedGameTime() / 1000.0f;
            // A single subtraction rather than a modulo, so the offset stays bounded as long as
            // one frame's step is smaller than skyWrap.
            if (m_skyOffset > skyWrap)
            {
                m_skyOffset -= skyWrap;
            }
            // All three sky nodes share the same translation, so they scroll together.
            SkyModel.SetNodeMatrix("sky0", Matrix.CreateTranslate(m_skyOffset, 0, 0));
            SkyModel.SetNodeMatrix("sky1", Matrix.CreateTranslate(m_skyOffset, 0, 0));
            SkyModel.SetNodeMatrix("sky2", Matrix.CreateTranslate(m_skyOffset, 0, 0));
        }

        public static void UpdateAvatars(GameTime gameTime)
        {
            for (int i = 0; i < Avatars.Count(); ++i)
            {
                Avatars[i].Update(gameTime);
            }
        }

        public static void RenderAvatars(GameTime gameTime)
        {
            for (int i = 0; i < Avatars.Count(); ++i)
            {
                Avatars[i].Render();
            }
        }

        public static void PlaySound(string name, float volume)
        {
            PlaySound(name, volume, 0.0f);
        }

        /// <summary>
        /// Nothing plays when the "sound" setting is off or the volume is 0.05 or less, so a 0.05
        /// request is silent and 0.06 plays.
        /// </summary>
        public static void PlaySound(string name, float volume, float pitch)
        {
            if (PersistentSettings.GetBool("sound") && volume > 0.05f)
            {
                SoundObject sound = AudioManager.CreateSoundObject("Sound/" + name, 1);
                // Category 1 is the second of the two categories set up in Initialize.
                sound.SetCategory(1);
                sound.SetVolume(volume);
                sound.SetPitch(pitch);
                sound.Play();
            }
        }

        /// <summary>
        /// Picks the game class from Mode and stores it as the current game. It does not destroy an
        /// existing game, and a mode missing from the switch returns whatever m_game already held.
        /// </summary>
        public static BaseGame CreateGame()
        {
            switch (Mode)
            {
                case GameMode.Bowling: m_game = new BowlingGame(m_instance); break;
                case GameMode.Shuffleboard: m_game = new ShuffleGame(m_instance); break;
                case GameMode.Challenge: m_game = new PuzzleGame(m_instance); break;
                case GameMode.Editor: m_game = new EditorGame(m_instance); break;
                case GameMode.Practice: m_game = new PracticeGame(m_instance); break;
                case GameMode.Shuffleboard_2P: m_game = new PassAndPlayGame(m_instance); break;
            }
            return m_game;
        }

        public static BaseGame GetGame()
        {
            return m_game;
        }

        /// <summary>
        /// Calls Destroy only when a game exists; afterwards GetGame returns null and Update and
        /// Render fall back to the menu scene.
        /// </summary>
        public static void DestroyGame()
        {
            if (m_game != null)
            {
                m_game.Destroy();
            }
            m_game = null;
        }

        /// <summary>
        /// The toast receives the balance before the award. The new total is capped and saved at
        /// once, so 99,950 plus 100 is stored as 100,000.
        /// </summary>
        public static void AwardCash(int amt)
        {
            int val = PersistentSettings.GetInt("cash");
            // Relies on m_menu, which is created in the Initialize state of Update.
            m_instance.m_menu.ShowToast(val, amt);
            val += amt;
            val = Noodles.Math.Min(val, MAX_CASH_AMOUNT);
            PersistentSettings.SetInt32("cash", val);
            PersistentSettings.Syncronize();
        }

        public static void AwardAchievement(string key)
        {
            XnaGame.AwardAchievement(key);
            Analytics.AchievementAwarded(key);
        }

        /// <summary>
        /// Replaces only the first '%' in text, so "Score % of %" with "10" gives "Score 10 of %".
        /// Repeated calls fill placeholders from left to right, and text without '%' comes back
        /// unchanged.
        /// </summary>
        public static string Substitute(string text, string value)
        {
            int si = text.IndexOf('%');
            if (si >= 0)
            {
                return text.Substring(0, si) + value + text.Substring(si + 1);
            }
            return text;
        }

        public static void Quit()
        {
            m_instance.QuitApp();
        }

        public override void AppStateChanged(ApplicationState newState)
        {
            switch (newState)
            {
                case ApplicationState.Resume:
                    // Avatars are rebuilt on resume only after loading, because RefreshAvatars
                    // reads the room model.
                    if (IsLoaded())
                    {
                        RefreshAvatars();
                    }
                    break;
                case ApplicationState.Start:
                    m_wasDeactivated = false;

                    // The accent colour is re-read on Start and the menu is told to refresh its
                    // colours.
                    System.Windows.Media.Color accent = (System.Windows.Media.Color)(Application.Current.Resources["PhoneAccentColor"]);
                    AccentColor = new Color(accent.R / 255.0f, accent.G / 255.0f, accent.B / 255.0f, accent.A / 255.0f);

                    Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;

                    if (m_menu != null)
                    {
                        m_menu.RefreshColor();
                    }

                    if (m_game != null)
                    {
                        Analytics.GameStarted(m_game.Mode.ToString());
                    }

                    break;
                case ApplicationState.Deactivate:
                    m_wasDeactivated = true;
                    // On deactivation an active game is saved, reported to analytics and paused,
                    // in that order.
                    if (m_game != null)
                    {
                        m_game.ForceSave();
                        Analytics.GameEnded(m_game.Mode.ToString());
                        m_game.Pause();
                    }
                    break;
                case ApplicationState.Reactivate:
                    m_wasDeactivated = true;
                    break;
                case ApplicationState.Close:
                    // Closing reports whether the app was deactivated or reactivated since the
                    // last Start.
                    Analytics.Closing(m_wasDeactivated);
                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            m_update_Fps = gameTime.FPS();

            base.Update(gameTime);

            switch (State)
            {
                // Creating the menu here means m_menu exists before BeginLoadingContent, so the
                // Loading branch can call it.
                case ShellState.Initialize:
                    m_menu = new BowlingMenuSystem(this, m_screenWidth, m_screenHeight, Text);
                    m_menu.set("splash");
                    State = ShellState.Running;
                    break;
                case ShellState.Loading:
                    m_menu.Process(gameTime);
                    // Join(33) waits at most 33 ms, about one frame at the 30 FPS target, so the
                    // menu keeps animating while the loader runs. On success the menu loads its
                    // own content on this thread and the shell returns to Running.
                    if (m_loadingThread.Join(33))
                    {
                        m_menu.LoadContent();
                        m_isLoaded = true;
                        State = ShellState.Running;
                        m_loadingThread = null;
                    }
                    break;
                case ShellState.Running:
                    m_menu.Process(gameTime);
                    if (m_game != null)
                    {
                        m_game.Update(gameTime);
                    }
                    else
                    {
                        // With no game, the menu scene is updated only once loading has finished,
                        // since the scene uses loaded models.
                        if (m_isLoaded)
                        {
                            m_menu.UpdateScene(gameTime);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads the model and its animation from the same "Models/"+name path.
        /// </summary>
        private static N3DActorObject CreateActor(string name)
        {
            N3DActorObject actor = new N3DActorObject();
            actor.Initialize(name, "Models/" + name, null, null);
            actor.LoadAnimation("Models/" + name);
            return actor;
        }

        /// <summary>
        /// Nothing is drawn in the Initialize state.
        /// </summary>
        public override void Render(GameTime gameTime)
        {
            switch (State)
            {
                case ShellState.Loading:
                case ShellState.Running:
                    // A game that exists but is not ready yet falls back to the menu scene, and
                    // the scene is drawn only after loading has finished.
                    if (m_game != null && m_game.IsReady)
                    {
                        m_game.Render(m_graphics, gameTime);
                    }
                    else if (m_isLoaded)
                    {
                        m_menu.RenderScene(m_graphics, gameTime);
                    }

                    // The menu overlay and banner ad are drawn after the scene, so they appear on
                    // top of both the game and the menu scene.
                    if (m_menu != null)
                    {
                        m_menu.BeginDraw(m_graphics);
                        m_menu.Draw(m_graphics);
                        m_menu.EndDraw(m_graphics);
                        m_menu.RenderBannerAd(m_graphics, gameTime);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the config threshold "stars_needed_lvlN" minus the stars earned. With a
        /// threshold of 12 and 9 stars that is 3, and the result goes negative once the player has
        /// more stars than needed. Level 0 always needs 0, and a missing key counts as 0.
        /// </summary>
        public static int StarsNeededForLevel(int level)
        {
            if (level == 0) return 0;
            int totalStars = PersistentSettings.GetInt("total_stars");
            return (int)GetParameterAsFloat("stars_needed_lvl" + level) - totalStars;
        }

        /// <summary>
        /// Collects each "Item" element's "Key" and "Value" children into a dictionary; a repeated
        /// key makes Dictionary.Add throw, and an Item without a Key or Value child throws a
        /// NullReferenceException.
        /// </summary>
        private Dictionary<string, string> LoadSettings(string filename)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            XElement element = XElement.Load(filename);
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> collection =
                from item in element.Descendants("Item")
                select new System.Collections.Generic.KeyValuePair<string, string>(item.Element("Key").Value, item.Element("Value").Value);
            foreach (System.Collections.Generic.KeyValuePair<string, string> setting in collection)
            {
                settings.Add(setting.Key, setting.Value);
            }
            return settings;
        }

        /// <summary>
        /// Same Item/Key/Value parsing as LoadSettings, but reads from a persistent-storage stream
        /// that is disposed once parsing finishes.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> LoadSettingsFromStorage(string filename)
        {
            System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
            Stream stream = PersistentStorage.GetFileStream(filename, FileMode.Open);
            XElement element = XElement.Load(stream.BaseStream());
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> collection =
                from item in element.Descendants("Item")
                select new System.Collections.Generic.KeyValuePair<string, string>(item.Element("Key").Value, item.Element("Value").Value);
            foreach (System.Collections.Generic.KeyValuePair<string, string> setting in collection)
            {
                settings.Add(setting.Key, setting.Value);
            }
            stream.Dispose();
            return settings;
        }

        public static float GetParameterAsFloat(string key)
        {
            string value;
            float output;
            // Invariant culture makes "1.5" parse the same on every phone locale; a missing key or
            // unparsable text gives 0.
            if (m_configParameters.TryGetValue(key, out value) && float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out output))
            {
                return output;
            }
            return 0.0f;
        }

        /// <summary>
        /// A missing key returns an empty string.
        /// </summary>
        public static string GetParameterAsString(string key)
        {
            string output;
            if (m_configParameters.TryGetValue(key, out output))
            {
                return output;
            }
            return "";
        }

        /// <summary>
        /// Filled in Initialize from "Text/Strings"; menus look up keys such as "bowl_title" here.
        /// </summary>
        public static Dictionary<string, string> Text { get; protected set; }
    }
}
