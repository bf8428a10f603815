/*
 * Steps through a splash sequence as a state machine: two logo items are shown in turn, then the
 * loading panel, after which the main menu is loaded and content loading begins. Each logo stage
 * moves on only when its item reaches MenuItemState.Hold, and the loading stage moves on only once
 * BowlingShell reports content loaded. It then makes the preloaded main menu current. A tombstoned
 * restart skips the logos and starts in Loading. Finished unloads this menu and empties the
 * parent's menu history.
 */
using System.Linq;
using System.Text;

using Noodles;
using Noodles.Game;
using Noodles.FengShui;
using Noodles.Rendering;

namespace ShuffleBowling.Menu
{
    public class SplashMenu : BowlingMenu
    {
        enum SplashState
        {
            MicrosoftLogo,
            Babalogo,
            PhysicsLogo,
            Loading,
            Finished
        };

        /// <summary>
        /// Current stage; starts at the first logo, or at Loading when Initialize sees a tombstoned
        /// restart.
        /// </summary>
        SplashState m_state;

        /// <summary>
        /// Seconds left until the loading dots next change; it starts at 0, so the first loading
        /// update refreshes the text at once.
        /// </summary>
        float m_loadingTimer;
        int m_loadingCounter;
        /// <summary>
        /// Makes the load block run a single time, even though loading_ui stays in Hold on later
        /// frames.
        /// </summary>
        bool m_loadingStarted;

        /// <summary>
        /// The main menu is loaded before content loading starts, and it is made current only when
        /// loading completes.
        /// </summary>
        BowlingMenu m_mainMenu;

        /// <summary>
        /// Reused so the loading text is rebuilt without a new builder each time the dot count
        /// changes.
        /// </summary>
        System.Text.StringBuilder m_stringBuilder;
    
        public SplashMenu(BowlingMenuSystem parent)
            : base(parent)
        {
            ShouldUnloadContent = true;
            IsAdEnabled = false;
            m_stringBuilder = new System.Text.StringBuilder();

            m_state = SplashState.MicrosoftLogo;
        }

        public override void Finished()
        {
            base.Finished();

            // We clear all menus here in case we tombstoned the game
            // and re-execute from the beginning.
            parent.unload(this);
            // Leaves the history empty, so the splash is not kept as a menu to go back to.
            parent.previousMenus.Clear();
        }

        public override void Initialize()
        {
            // After tombstoning, the logo is hidden and the loading panel is made visible, so the
            // state jumps straight to Loading.
            if(XnaGame.WasTombstoned)
            {
                Items["mgs_logo"].visible = false;
                Items["loading_ui"].visible = true;
                m_state = SplashState.Loading;
            }

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {    
            // Divided by 1000 so it matches the 0.5 second reset of the dot timer below.
            float elapsed = gameTime.ElapsedGameTime() / 1000.0f;

            base.Update(gameTime);

            switch (m_state)
            {
                case SplashState.MicrosoftLogo:
                    // Wait for the Microsoft logo to complete one animation, then play the zalrinor logo
                    if (Items["mgs_logo"].state == MenuItemState.Hold)
                    {
                        Hide("mgs_logo");
                        Items["babalogo"].Show(3000);
                        m_state = SplashState.Babalogo;
                    }
                    break;
                case SplashState.Babalogo:
                    if(Items["babalogo"].state == MenuItemState.Hold)
                    {
                        Hide("babalogo");
                        Items["loading_ui"].Show(3500);
                        m_state = SplashState.Loading;
                    }
                    break;

                case SplashState.Loading:
                    if (Items["loading_ui"].state == MenuItemState.Hold && !m_loadingStarted)
                    {
                        m_loadingStarted = true;

                        m_loadingCounter = 0;

                        // This only returns here when the game has been re-loaded after having been discarded
                        // due to memory-usage. It is here to ensure that we surpass this state only after
                        // when the content has completely loaded.
                        m_mainMenu = (BowlingMenu)parent.Load("mainmenu");
                        BowlingShell.Instance().BeginLoadingContent();
                    }
                    else if (m_loadingStarted && BowlingShell.IsLoaded())
                    {
                        // Setting Finished means no case matches on later updates, so the splash
                        // does no more work after handing over.
                        m_state = SplashState.Finished;
                        parent.set(m_mainMenu);
                    }

                    // Update the dots in the loading text
                    if (m_loadingStarted)
                    {
                        bool dirty = false;
                        m_loadingTimer -= elapsed;

                        if (m_loadingTimer <= 0.0f)
                        {
                            dirty = true;

                            // Post-increment compares the old value, so the count goes 1, 2, 3, 4
                            // and then 0: at 4, 4 > 3 holds and the 5 is reset to 0.
                            if (m_loadingCounter++ > 3) m_loadingCounter = 0;

                            m_loadingTimer = 0.5f;
                        }

                        if (dirty)
                        {
                            m_stringBuilder.Clear();
                            m_stringBuilder.Append(BowlingShell.Text["LOADING"]);
                            for (int j = 0; j < m_loadingCounter; j++)
                            {
                                m_stringBuilder.Append(". ");
                            }
                            
                            // The text is only replaced on a timer tick, not on every frame.
                            Items["loading_ui"].children["loading"].text = m_stringBuilder.ToString();
                        }
                    }

                    break;
            }
        }

        public override void DrawMenuItem(Graphics graphics, MenuItem item, float x, float y, float alpha, float scale, float rotation)
        {
            base.DrawMenuItem(graphics, item, x, y, alpha, scale, rotation);
        }
    }
}
