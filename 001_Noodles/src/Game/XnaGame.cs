/*
 * Runs the XNA game loop on the phone and forwards it to the engine shell made by CreateShell. The
 * constructor sets up graphics and the phone lifecycle events, and Initialize starts the renderer,
 * gamer services and the shell; each Update and Draw counts frames and calls Shell.Update or
 * Shell.Render. Xbox LIVE achievement and leaderboard calls are static and asynchronous, and they
 * share static flags that let one award request run at a time, plus a queue of keys still to send.
 * Awards are first saved in persistent settings under "ach_" plus the key, so a later achievement
 * fetch can find and resend any that are not yet earned online.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

using Noodles;
using Noodles.Rendering;
using Noodles.Input;
using Noodles.Collections;

namespace Noodles.Game
{
    /// <summary>
    /// Static members reach the graphics device through Instance, which the constructor sets.
    /// </summary>
    public abstract class XnaGame : Microsoft.Xna.Framework.Game
    {
        // EVENTS =======================================================================

        public delegate void AchievementsChangedEvent();

        // PROPERTIES ===================================================================

        // The NoodlesGame shell
        internal NoodlesGame Shell = null;

        // Is LIVE service enabled
        static private bool m_isLiveEnabled = false;

        // Is trail mode
        static private bool m_isTrialMode = false;

        // Was tombstoned.. or read, did we tombstone since last app start
        static public bool WasTombstoned { get; protected set; }

        // Static pointer to this app
        static public XnaGame Instance { get; protected set; }

        // Sprite batch for all 2D rendering
        public SpriteBatch SpriteBatch { get; protected set; }

        // Screen Width
        public int ScreenWidth { get; protected set; }

        // Screen Height
        public int ScreenHeight { get; protected set; }

        // List of achievements, dont add or remove from this list
        static public Noodles.Collections.List<AchievementItem> Achievements { get; protected set; }

        // VARIABLES ====================================================================

        // This game time
        private GameTime m_updateGameTime;
        /// <summary>
        /// Separate engine clocks for Update and Draw; each is fed XNA's time on its own call, and
        /// both get the measured frame rate once a second.
        /// </summary>
        private GameTime m_drawGameTime;

        // Graphics
        private GraphicsDeviceManager m_graphicsDeviceManager;

        // FPS
        private float m_fps = 0.0f;
        /// <summary>
        /// Draw calls counted since the last one-second mark; Update turns that count into m_fps
        /// and starts it again.
        /// </summary>
        private int m_frameCounter = 0;
        private TimeSpan m_elapsedTime = TimeSpan.Zero;

        // Xbox
        public static bool SimulateTitleUpdate = false;
        /// <summary>
        /// SimulateTitleUpdate is read on every Update and lets the gamepad Back button raise the
        /// update prompt; SimulateTrialMode is read only in InitializeGamerServices.
        /// </summary>
        public static bool SimulateTrialMode = false;

        // The XNA GamerServices component
        private GamerServicesComponent m_gamerServices;

        // Whether or not we need to update the XNA framework
        private bool m_updateRequired = false;

        // We should only show the title update message once
        private static bool m_hasShownTitleUpdate = false;

        // Achievements
        private static bool m_isBusy = false;
        /// <summary>
        /// m_isBusy is true while an award request is in flight, so only one runs at a time.
        /// m_synchronizeAchievements lets achievement fetches queue offline-only awards until
        /// sending them starts.
        /// </summary>
        private static bool m_synchronizeAchievements = false;

        //Gets set when the achievements are retrieved.
        //It can then be used in AwardAchievement to skip achievements that are already earned.
        private static AchievementCollection m_achievementCollection = null;
        /// <summary>
        /// Keys waiting to be awarded online, sent from the front one at a time; AwardAchievement
        /// adds a key only if it is not already there.
        /// </summary>
        private static Noodles.Collections.List<string> m_pendingAchievements = null;

        //Fires when the achievements are acquired.
        static public event AchievementsChangedEvent AchievementsChanged;

        //LeaderboardRetrieved
        public static Action<LeaderboardIdentity, Noodles.Collections.List<LeaderboardItem>> LeaderboardRetrieved;

        // ==============================================================================

        public abstract NoodlesGame CreateShell();

        public XnaGame()
        {
            // Set before CreateShell runs, so the shell can already reach the game through
            // Instance.
            Instance = this;
            ContentManager.Initialize();

            m_updateGameTime = new GameTime();
            m_drawGameTime = new GameTime();

            Shell = CreateShell();
            Shell.xnaGame = this;

            m_graphicsDeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // 333333 ticks of 100 ns is about 33.3 ms, so the fixed-step Update runs about 30
            // times a second.
            TargetElapsedTime = TimeSpan.FromTicks(333333);

            // The back buffer starts at the adapter's current display size; SetScreenSize can
            // change it later.
            ScreenWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            ScreenHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            m_graphicsDeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            m_graphicsDeviceManager.PreferredBackBufferWidth = ScreenWidth;
            m_graphicsDeviceManager.PreferredBackBufferHeight = ScreenHeight;

            // Phone lifecycle events, separate from XNA's OnActivated and OnDeactivated below:
            // these report the app being suspended by the phone and resumed.
            PhoneApplicationService.Current.Activated += new EventHandler<ActivatedEventArgs>(Current_Activated);
            PhoneApplicationService.Current.Deactivated += new EventHandler<DeactivatedEventArgs>(Current_Deactivated);

            // A window of the phone's size: on a desktop, fullscreen keeps the window at its first
            // size instead of the phone's screen.
            m_graphicsDeviceManager.IsFullScreen = false;
        }

        public void SetScreenSize(int width, int height)
        {
            // ApplyChanges resizes the buffer at once, and the width and height fields follow so
            // callers see the new size.
            m_graphicsDeviceManager.PreferredBackBufferWidth = width;
            m_graphicsDeviceManager.PreferredBackBufferHeight = height;
            m_graphicsDeviceManager.ApplyChanges();
            ScreenWidth = width;
            ScreenHeight = height;
        }

        protected override void Initialize()
        {
            // The GraphicsDevice exists from Initialize on, so the renderer and the SpriteBatch
            // are made here and not in the constructor.
            Noodles.N3D.Renderer.Initialize();
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // Gamer services start before the shell, so trial mode is already read when the shell
            // initializes.
            InitializeGamerServices();

            Shell.InitializeInternals();
            Shell.Initialize();

            // A fresh launch tells the shell it is launching; a return from tombstoning only sets
            // WasTombstoned, and the resume arrives through Current_Activated.
            if (PhoneApplicationService.Current.StartupMode == StartupMode.Launch)
            {
                WasTombstoned = false;
                Shell.AppStateChanged(ApplicationState.ApplicationLaunching);
            }
            else
            {
                WasTombstoned = true;
            }
        }

        static public bool IsTrialMode()
        {
            return m_isTrialMode;
        }

        protected override void LoadContent()
        {
        }

        protected override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // FPS
            m_elapsedTime += gameTime.ElapsedGameTime;

            // Once more than a second has gathered, the frames drawn become the rate. Subtracting
            // one second instead of resetting keeps the overrun, so 1.02 s leaves 0.02 s toward
            // the next count.
            if (m_elapsedTime > TimeSpan.FromSeconds(1))
            {
                m_elapsedTime -= TimeSpan.FromSeconds(1);
                m_fps = m_frameCounter;
                m_frameCounter = 0;
                m_updateGameTime.m_fps = m_fps;
                m_drawGameTime.m_fps = m_fps;
            }

            // Update GamerServices system
            try
            {
                // The component is pumped by hand, and only while LIVE started and no title update
                // is required.
                if (!m_updateRequired && m_isLiveEnabled == true)
                {
                    m_gamerServices.Update(gameTime);
                }
            }
            catch (GameUpdateRequiredException)
            {
                // Set this flag to not use live stuffs and show tile update
                m_updateRequired = true;

                // m_updateRequired stays set, so gamer services are not pumped again for the rest
                // of this run.
                ShowTitleUpdateMessageAsync();
            }
            catch (Exception)
            {
                // Ignore??
            }

            m_updateGameTime.Update(gameTime);

            base.Update(gameTime);

            // The shell is updated only while the game is active; timing and gamer services above
            // still run when it is not.
            if (IsActive)
            {
                if (SimulateTitleUpdate && !m_hasShownTitleUpdate)
                {
                    GamePadState gamepadState = GamePad.GetState(PlayerIndex.One);
                    if (gamepadState.Buttons.Back == ButtonState.Pressed)
                    {
                        ShowTitleUpdateMessageAsync();
                        // Skips the shell update for this frame.
                        return;
                    }
                }

                Shell.Update(m_updateGameTime);
            }
        }

        private void InitializeGamerServices()
        {
            // This stuff is hardcoded to player 1 for all interactions
            if (XnaGame.SimulateTrialMode)
            {
                // Set before Guide.IsTrialMode is read below, so the simulated trial shows up in
                // m_isTrialMode.
                Guide.SimulateTrialMode = true;
            }

            // Lets achievement fetches queue offline awards until the first batch starts sending.
            m_synchronizeAchievements = true;

            m_isTrialMode = Guide.IsTrialMode;
            m_pendingAchievements = new Noodles.Collections.List<string>();
            Achievements = new Noodles.Collections.List<AchievementItem>();

            m_gamerServices = new GamerServicesComponent(this);

            try
            {
                // Every sign-in triggers a fresh achievement fetch and a new trial-mode check.
                SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
                m_updateRequired = false;
                m_hasShownTitleUpdate = false;
                m_gamerServices.Initialize();

                // Reached only if Initialize did not throw; otherwise the game keeps running with
                // the LIVE calls turned off.
                m_isLiveEnabled = true;
            }
            catch (System.Exception)
            {
                // We still want to allow the game to work without live
                m_isLiveEnabled = false;
            }
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            GetAchievementsAsync();
            m_isTrialMode = Guide.IsTrialMode;
        }

        private static void ShowTitleUpdateMessageAsync()
        {
            // Display a message box if the title update is required
            if (!Guide.IsVisible && !m_hasShownTitleUpdate)
            {
                // Set before the box opens, so the prompt appears at most once per run.
                m_hasShownTitleUpdate = true;

                string buttonYes = "yes";
                string buttonNo = "no";
                string title = "Update Required";
                string output = "An update is available! This update is required to connect to Xbox LIVE.\n\nUpdate now?";
                System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>();
                options.Add(buttonYes);
                options.Add(buttonNo);

                // Buttons are indexed in list order, so 0 is yes and 1 is no; focus starts on
                // button 1.
                Guide.BeginShowMessageBox(title, output, options, 1, MessageBoxIcon.Alert, MessageBoxFinished, null);
            }
        }

        private static void MessageBoxFinished(IAsyncResult result)
        {
            // EndShowMessageBox returns null when the box closed without a button press.
            int? resultNullable = Guide.EndShowMessageBox(result);
            int response = resultNullable.GetValueOrDefault();

            if (resultNullable == null)
            {
                // Ignore??
                return;
            }

            // See which button they pressed
            switch (response)
            {
                // It pressed yes..
                case 0:
                {
                    // Wait for the guide to get closed
                    while (Guide.IsVisible) ;

                    // Trial users are sent to the marketplace for the full game; other users get
                    // the detail page through the task.
                    if (Guide.IsTrialMode)
                    {
                        // Go the the marketplace and get the full version
                        Guide.ShowMarketplace(PlayerIndex.One);
                    }
                    else
                    {
                        MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                        marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
                        marketplaceDetailTask.Show();
                    }
                    break;
                }

                // They didn't want to update so stop using LIVE
                case 1:
                {
                    // Declining turns LIVE off, so leaderboard sends are skipped and reads report
                    // null.
                    m_isLiveEnabled = false;
                    break;
                }
            }
        }

        static public void GetAchievementsAsync()
        {
            try
            {
                // Any exception is swallowed; the list then stays as it was and
                // AchievementsChanged does not fire.
                Gamer.SignedInGamers[PlayerIndex.One].BeginGetAchievements(new AsyncCallback(GetAchievementsCompleted), null);
            }
            catch (Exception)
            {
            }
        }

        static private void GetAchievementsCompleted(IAsyncResult ar)
        {
            try
            {
                m_achievementCollection = Gamer.SignedInGamers[PlayerIndex.One].EndGetAchievements(ar);

                // The same list object is cleared and refilled, not replaced.
                Achievements.Clear();

                foreach (Achievement a in m_achievementCollection)
                {
                    AchievementItem item = new AchievementItem(a);
                    item.CreateImage(Instance.GraphicsDevice);

                    // Check if we have any offline awards that we need to award online again
                    if (!a.IsEarned)
                    {
                        // An achievement not earned online but saved locally was awarded offline.
                        // It is shown as earned and moved to the front, and its key is queued
                        // while m_synchronizeAchievements is set. For example, with "ach_X" saved
                        // and X unearned, X goes to index 0 and "X" joins m_pendingAchievements.
                        if (Noodles.IO.InternalPersistentSettings.GetBool("ach_" + a.Key))
                        {
                            item.ForceEarned = true;

                            if(m_synchronizeAchievements)
                            {
                                m_pendingAchievements.Add(a.Key);
                            }

                            Achievements.Insert(0, item);
                            continue;
                        }
                    }

                    Achievements.Add(item);
                }

                // Try and award pending achievements
                if (m_synchronizeAchievements && m_pendingAchievements.Count() > 0)
                {
                    // Cleared before sending, so later fetches, including the one made after the
                    // queue empties, do not queue the same keys again.
                    m_synchronizeAchievements = false;
                    AwardPendingAchievement();
                }

                // Fire the event
                if (AchievementsChanged != null)
                {
                    // Raised directly on the completion callback, not through the dispatcher as
                    // leaderboard results are.
                    AchievementsChanged();
                }
            }
            catch (Exception)
            {

            }
        }

        static public void AwardAchievement(string key)
        {
            // Store the achievement offline
            Noodles.IO.InternalPersistentSettings.SetBool("ach_" + key, true);
            // Saved first, so the award outlives a failure below and a later fetch can resend it.
            Noodles.IO.InternalPersistentSettings.Syncronize();

            // If we have achievements..
            if (Gamer.SignedInGamers.Count > 0)
            {
                //If we know we've earned this achievement, don't bother awarding it again.
                if (m_achievementCollection != null)
                {
                    // Once the list is known, a key already earned online is not sent again; the
                    // local flag above is still set.
                    if (m_achievementCollection[key].IsEarned)
                    {
                        return;
                    }
                }

                // If we arent busy..
                if (!m_isBusy)
                {
                    // Set before the request starts, because its completion may run at once and
                    // clear it; when the request starts, the key is not queued.
                    m_isBusy = true;
                    SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

                    try
                    {
                        gamer.BeginAwardAchievement(key, new AsyncCallback(AwardAchievementCompleted), key);
                        return;
                    }
                    catch (Exception)
                    {
                        // A request that did not start leaves the key queued below.
                        m_isBusy = false;
                    }
                }
            }

            // Reached when nobody is signed in, a request is already in flight, or starting one
            // threw; the key then waits in the queue without duplicates.
            if (m_pendingAchievements.Contains(key) == false)
            {
                m_pendingAchievements.Add(key);
            }
        }

        static private void AwardPendingAchievement()
        {
            // With nobody signed in, the queued keys stay where they are.
            if (Gamer.SignedInGamers.Count > 0 && m_pendingAchievements.Count() > 0)
            {
                // Oldest key first. It leaves the queue before sending, so a failed request drops
                // it from the queue while its local flag stays.
                string key = m_pendingAchievements[0];
                m_pendingAchievements.RemoveAt(0);

                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

                // Busy before the request starts, since its completion may run at once and clear
                // it.
                m_isBusy = true;
                try
                {
                    gamer.BeginAwardAchievement(key, new AsyncCallback(AwardAchievementCompleted), key);
                }
                catch (Exception)
                {
                    m_isBusy = false;
                }
            }
        }

        static private void AwardAchievementCompleted(IAsyncResult ar)
        {
            try
            {
                // EndAwardAchievement throws when the award failed, which clears m_isBusy in the
                // catch and stops the chain; the remaining queue moves only after a later award
                // completes.
                Gamer.SignedInGamers[PlayerIndex.One].EndAwardAchievement(ar);

                m_isBusy = false;

                // If more, award again
                if (m_pendingAchievements.Count() > 0)
                {
                    // Chains the next key, so the queue drains one request at a time; once it is
                    // empty, the list is fetched again to show the new state.
                    AwardPendingAchievement();
                }
                else
                {
                    GetAchievementsAsync();
                }
            }
            catch (Exception)
            {
                // Shit.. dont exceed the server, lets just forget about it for now
                m_isBusy = false;
            }
        }

        static public void SendToLeaderboard(LeaderboardItem item)
        {
            try
            {
                // Nothing is written unless LIVE is on and a gamer is signed in, and errors are
                // swallowed.
                if (m_isLiveEnabled && Gamer.SignedInGamers.Count > 0)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];

                    // The item writes its own entry through player one's leaderboard writer.
                    item.WriteEntry(gamer.LeaderboardWriter);
                    
                }
            }
            catch(Exception)
            {
            }
        }

        static public void GetLeaderboardAsync(LeaderboardIdentity id, int pageSize)
        {
            try
            {
                if (m_isLiveEnabled && Gamer.SignedInGamers.Count > 0)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                    // The id is passed as the async state so the completion knows which board it
                    // read.
                    LeaderboardReader.BeginRead(id, gamer, pageSize, GetLeaderboardCompleted, id);
                }
                else
                {
                    // Listeners get null, not an empty list, when LIVE is off or nobody is signed
                    // in.
                    OnLeaderboardRetrieved(id, null);
                }
            }
            catch (Exception)
            {
                OnLeaderboardRetrieved(id, null);
            }
        }

        // Called when whenever the leaderboards are downloaded from the server
        static private void GetLeaderboardCompleted(IAsyncResult result)
        {
            LeaderboardIdentity id = (LeaderboardIdentity)result.AsyncState;

            try
            {
                LeaderboardReader leaderboardReader = LeaderboardReader.EndRead(result);

                Noodles.Collections.List<LeaderboardItem> items = new Noodles.Collections.List<LeaderboardItem>();

                // Rank is the entry's position in the page read: the first entry gets 1, the
                // second 2, and so on.
                int counter = 1;
                foreach(LeaderboardEntry entry in leaderboardReader.Entries)
                {
                    LeaderboardItem item = new LeaderboardItem(entry);
                    item.Rank = counter;
                    items.Add(item);
                    counter++;
                }

                OnLeaderboardRetrieved(id, items);
            }
            catch (Exception)
            {
                OnLeaderboardRetrieved(id, null);
            }
        }

        static private void OnLeaderboardRetrieved(LeaderboardIdentity id, Noodles.Collections.List<LeaderboardItem> items)
        {
            if (LeaderboardRetrieved != null)
            {

                // Results are posted to the UI dispatcher, so listeners run there and not on the
                // callback thread.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    LeaderboardRetrieved(id, items);
                });
            }
        }

        protected override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Counts drawn frames for the rate that Update computes.
            m_frameCounter++;
            m_drawGameTime.Update(gameTime);
            
            base.Draw(gameTime);

            // The phone discards the back buffer and its depth at every Present; the desktop keeps
            // them, and the old depth would hide this frame's scene where the last one was nearer.
            GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
            Shell.Render(m_drawGameTime);
        }

        void Current_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // The phone is suspending the app; Current_Activated reports the return.
            Shell.AppStateChanged(ApplicationState.ApplicationBeingSuspended);
        }

        void Current_Activated(object sender, ActivatedEventArgs e)
        {
            Shell.AppStateChanged(ApplicationState.ApplicationBeingActivated);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);

            // Audio hears about a focus change before the shell does.
            Noodles.Audio.AudioManager.OnActivated();

            Shell.AppStateChanged(ApplicationState.ApplicationBeingShown);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);

            Noodles.Audio.AudioManager.OnDeactivated();

            Shell.AppStateChanged(ApplicationState.ApplicationBeingHidden);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            base.OnExiting(sender, args);

            // The shell is told after XNA's own exit handling has run.
            Shell.AppStateChanged(ApplicationState.ApplicationIsExiting);
        }
    }
}
