/*
 * Runs the game's menu layer: it builds each named screen on demand, passes the gamepad Back
 * button to the active screen, and keeps a toast overlay updated and drawn on top of the menus. It
 * also manages a banner ad. LoadContent starts the ad component and requests an ad, which the next
 * Process call creates; the first ad error switches from the expert id to the exchange id and
 * requests another. While the ad is shown, a countdown refreshes it. Separately, UpdateScene
 * sweeps the menu camera from side to side and RenderScene draws the 3D table backdrop with its
 * props and avatars.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Advertising;
using Microsoft.Advertising.Mobile;
using Microsoft.Advertising.Mobile.Xna;

using Noodles;
using Noodles.Game;
using Noodles.Input;
using Noodles.Rendering;
using Noodles.Collections;
using Noodles.FengShui;
using Noodles.N3D;

using ShuffleBowling.Menu;
using ShuffleBowling.Game;
using ShuffleBowling.Game.Props;

namespace ShuffleBowling
{
	public class BowlingMenuSystem : MenuSystem
	{
		readonly string ApplicationId = "YOUR_AD_APPLICATION_ID";
		/// <summary>
		/// Direction of the camera sweep in UpdateScene; it flips at the ±10 bounds.
		/// </summary>
		bool m_cameraIsMovingLeft = false;
		/// <summary>
		/// True only between a successful CreateAd and DestroyAd. Process and RenderBannerAd touch
		/// the ad component only while it is set, so a null adView returned by CreateAd is never
		/// used.
		/// </summary>
		bool m_isAdInitialized = false;
		public DrawableAd adView;
		/// <summary>
		/// Seconds left before the shown ad is refreshed; Process counts it down only while the ad
		/// is visible.
		/// </summary>
		float m_adRotationTimer = 0;
		/// <summary>
		/// Once AdError sets this, CreateAd takes the exchange id instead of the expert id; only
		/// LoadContent clears it.
		/// </summary>
		bool m_displayExchange;
		/// <summary>
		/// A pending request to build an ad, consumed by the next Process call; LoadContent and the
		/// first AdError set it.
		/// </summary>
		bool m_createNewAd;
		
		// the camera position for the 3d menus
		public Vector3 CameraPosition;
		public bool IsAdVisible = false;
		public BowlingShell Shell = null;
		public Camera Camera = null;
		public ToastMenu toaster;
		/// <summary>
		/// When false, the rotation timer still runs but expired refreshes are skipped.
		/// </summary>
		public static bool AdRotationEnabled;
		
		public BowlingMenuSystem(BowlingShell shell, int width, int height, Dictionary <string, string> text)
			: base (text, width, height)
		{	
			Shell = shell;
			
			// figure out the menu path for assets
			MenuPath = "Menus/";
			AssetPath = "Assets/";
			
			// setup the camera
			Camera = new Camera();
			CameraPosition = new Vector3(-1,18,28);
			Camera.Position = CameraPosition;
			Camera.Target = new Vector3(0,10, 0);
			
			// The cast matches the "toaster" case in CreateMenu, which builds a ToastMenu.
			toaster = (ToastMenu) Load("toaster");

			AdRotationEnabled = true;
		}
		
		public void LoadContent()
		{
			try
			{
				// Must succeed before any CreateAd, which uses AdGameComponent.Current; if this
				// throws, m_createNewAd stays false and no ad is ever requested.
				AdGameComponent.Initialize(XnaGame.Instance, ApplicationId);
				XnaGame.Instance.Components.Add(AdGameComponent.Current);

				m_displayExchange = false;
				m_createNewAd = true;
				// The parameter is in seconds, since Process subtracts frame time converted from
				// milliseconds to seconds.
				m_adRotationTimer = BowlingShell.GetParameterAsFloat("ad_banner_rotation");
			}
			catch(Exception e)
			{
			}
		}
		
		public void RefreshColor()
		{
			if (currentMenu != null)
			{
				((BowlingMenu)currentMenu).RefreshColor();
			}
		}
		
		private DrawableAd CreateAd()
		{
			string appId;
			string expertId = BowlingShell.GetParameterAsString("ad_expert_id");
			string exchangeId = BowlingShell.GetParameterAsString("ad_exchange_id");
			
			// The expert id is used unless it is "0", empty, or an earlier error turned on the
			// exchange fallback. Example: an expert id of "0" with an exchange id set gives the
			// exchange id; a set expert id and no error gives the expert id.
			if( expertId.Equals("0") || expertId.Length == 0 || m_displayExchange) 
			{
				appId = exchangeId;
			}
			else
			{
				appId = expertId;
			}

			// "0" or empty means no ad; the null return leaves m_isAdInitialized false, so nothing
			// else touches the ad.
			if (appId.Equals("0") || appId.Length == 0)
			{
				return null;
			}
			
			// The banner occupies a 480 by 80 rectangle at the top-left corner.
			DrawableAd ad = AdGameComponent.Current.CreateAd
            (
				appId,
                new Microsoft.Xna.Framework.Rectangle(0, 0, 480, 80),
                false
			);

            // Register for event notifications
			ad.EngagedChanged += new EventHandler(adView_EngagedChanged);
			ad.AdRefreshed += new EventHandler(AdImpression);
            ad.ErrorOccurred += new EventHandler<AdErrorEventArgs>(AdError);
         
			// Requests the first ad at once instead of waiting for the rotation timer.
			ad.Refresh();

			IsAdVisible = true;
			m_isAdInitialized = true;
			return ad;
		}
		
		/// <summary>
		/// Unsubscribing with new delegate instances works because delegates for the same method on
		/// the same object compare equal, so the handlers added in CreateAd are removed.
		/// </summary>
		private void DestroyAd()
		{
			// Unregister
			adView.EngagedChanged -= new EventHandler(adView_EngagedChanged);
			adView.AdRefreshed -= new EventHandler(AdImpression);
            adView.ErrorOccurred -= new EventHandler<AdErrorEventArgs>(AdError);

			m_isAdInitialized = false;
			IsAdVisible = false;
		}
		
		private void adView_EngagedChanged(object sender, EventArgs e)
		{
			// Log in instrumentation when the user has engaged with the ad
			if (adView.Engaged)
			{
				Analytics.AdEngagement();
			}
		}
		
		/// <summary>
		/// Logs the error and drops the ad. Only on the first failure does it switch to the
		/// exchange id and ask Process to build a replacement; after later failures no ad comes
		/// back until LoadContent runs again.
		/// </summary>
		private void AdError(object sender, AdErrorEventArgs e)
		{
			Analytics.Warning(e.Error.GetType().ToString(), e.Error.Message);
			DestroyAd();

			if (m_displayExchange == false)
			{
				m_displayExchange = true;
				m_createNewAd = true;
			}
		}
		
		/// <summary>
		/// Raised on each refresh, including the first one from CreateAd and each rotation.
		/// </summary>
		private void AdImpression(object sender, EventArgs e)
		{
			IsAdVisible = true;
			Analytics.AdImpression();
		}
	
		public void ShowToast(int totalCash, int cashEarned)
		{
			toaster.ShowToast(totalCash, cashEarned);
		}
		
		/// <summary>
		/// Names not listed here fall back to a plain BowlingMenu.
		/// </summary>
		public override Noodles.FengShui.Menu CreateMenu(string name)
		{
			switch (name)
			{
			case "toaster":
				return new ToastMenu(this);
			case "splash":
				return new SplashMenu(this);
				
			case "mainmenu":
				return new MainMenu(this);
			case "loading":
				return new LoadingMenu(this);
				
			case "editor":
				return new EditorMenu(this);
			
			case "game":
				return new GameplayMenu(this);
			
			case "shop":
				return new ShopMenu(this);
			
			case "filelist":
				return new EditorFileListMenu(this);
			
			case "help_options":
				return new HelpOptionsMenu(this);
			
			case "mode_select":
				return new ModeMenu(this);
				
			case "level_select":
				return new LevelSelectMenu(this);
			
			case "results":
				return new ResultsMenu(this);
			
			case "achievements":
				return new AchievementMenu(this);
				
			case "leaderboards":
				return new LeaderboardsMenu(this);
			}
			return new BowlingMenu(this);
		}
		
		public override void Process(GameTime gameTime)
		{
			base.Process(gameTime);
			
			// Frame time in seconds; ElapsedGameTime is divided by 1000, so it is taken as
			// milliseconds.
			float dt = gameTime.ElapsedGameTime() / 1000.0f;
			
			// Creating the ad and updating it are exclusive, so the frame that builds the ad skips
			// its update.
			if (m_createNewAd)
			{
				m_createNewAd = false;
				adView = CreateAd();
			}
			else if (m_isAdInitialized)
			{
				try {
					// The ad's visibility follows the current menu's IsAdEnabled every frame.
					// Example: with a 30 second rotation and 16 ms frames, the ad refreshes after
					// about 1875 visible frames; hidden frames do not count.
					adView.Visible = ((BowlingMenu) currentMenu).IsAdEnabled;

					if (adView.Visible)
					{
						m_adRotationTimer -= dt;

						if( AdRotationEnabled && m_adRotationTimer <= 0 )
						{
							// After a refresh the timer restarts from the full parameter value,
							// and any overshoot below zero is dropped.
							m_adRotationTimer = BowlingShell.GetParameterAsFloat("ad_banner_rotation");
							adView.Refresh();
						}
					}

					// The component is updated even while the banner is hidden.
					AdGameComponent.Current.Update(gameTime.XnaGameTime);
				}
				catch(Exception e)
				{
				}
			}
			
			if (currentMenu != null)
			{
				BowlingMenu menu = (BowlingMenu) currentMenu;
				
				// Back is passed on only while the menu is Active, so presses during transitions
				// are ignored.
				if (currentMenu.state == MenuState.Active)
				{
					GamePadDevice gamepad = InputManager.GetGamePad();
					
					if (gamepad.WasPressed(GamePadDevice.Buttons.Back))
					{
						menu.HandleBackKey();
					}
				}
			}
			
			// update the toaster
			toaster.Update(gameTime);
		}
		
		public virtual void UpdateCamera(GameTime gameTime)
		{
		}
		
		public virtual void UpdateScene(GameTime gameTime)
		{
			// update the camera position
			float cameraSpeed = 0.8f;
			
			if (m_cameraIsMovingLeft)
			{
				cameraSpeed *= -1;
			}
			
			// Moves at 0.8 units per second. Example: from the starting X of -1 it takes 13.75
			// seconds to reach 10, then 25 seconds for each 20-unit crossing. The bound checks run
			// after the move, so X can pass a bound by one frame's step.
			CameraPosition.X += cameraSpeed * gameTime.ElapsedGameTime() / 1000.0f;
			
			if (CameraPosition.X >= 10.0f)
			{
				m_cameraIsMovingLeft = true;
			}
			else if (CameraPosition.X < -10.0f)
			{
				m_cameraIsMovingLeft = false;
			}
			
			// update sky (for rotation)
			BowlingShell.UpdateSky(gameTime);
			
			// update the avatar elements
			BowlingShell.UpdateAvatars(gameTime);
			
			// update the scene
			if (currentMenu != null)
			{
				BowlingMenu menu = (BowlingMenu) currentMenu;
			
				menu.UpdateScene(gameTime);
			}
		}
		
		public override void Render(Graphics graphics)
		{
			// The toaster is drawn after the base menus so it sits on top of them.
			base.Render(graphics);
			
			// draw the toaster
			toaster.Render(graphics, 0, 0, 255);
		}
		
		/// <summary>
		/// Drawn separately from Render; it draws nothing until an ad has been created.
		/// </summary>
		public void RenderBannerAd( Graphics graphics, GameTime gameTime )
		{
			if( m_isAdInitialized )
			{
				try
				{
					AdGameComponent.Current.Draw( gameTime.XnaGameTime );
				}
				catch(Exception e)
				{
				}
			}
		}

		public virtual void RenderScene(Graphics graphics, GameTime gameTime)
		{
			// draw 3d assets
			Renderer.Begin(null);
			Renderer.SetView(Camera.ViewMatrix());
			// 45 degree field of view, with near and far planes at 0.1 and 1000.
			Renderer.SetProjection(Noodles.Math.ToRadians(45.0f), BowlingShell.AspectRatio(), 0.1f, 1000.0f);
			
			// draw sky
			Renderer.DrawModel(BowlingShell.SkyModel, null, Matrix.CreateIdentity());
			// The sky model goes through both the opaque and the translucent pass.
			Renderer.DrawTranslucentModel(BowlingShell.SkyModel, null, Matrix.CreateIdentity());
			
			// draw environment
			Renderer.DrawModel(BowlingShell.Environment.Model, null,
				Matrix.CreateIdentity());
			
			// draw table
			Renderer.DrawModel(BowlingShell.TableSurface, null,
				Matrix.CreateIdentity());
			
			// draw props
			Renderer.DrawModel(BowlingShell.PuckModel, null,
				BowlingShell.TableSurface.GetNodeMatrix("menu_puck1"));
			// Props sit at named nodes of the table model, so moving a node in the table asset
			// moves the prop.
			Renderer.DrawModel(BowlingShell.PuckModel, null,
				BowlingShell.TableSurface.GetNodeMatrix("menu_puck2"));
				
			Renderer.DrawModel(BowlingShell.PinModel, null,
				BowlingShell.TableSurface.GetNodeMatrix("menu_pin1"));
			Renderer.DrawModel(BowlingShell.PinModel, null,
				BowlingShell.TableSurface.GetNodeMatrix("menu_pin2"));
			Renderer.DrawModel(BowlingShell.PinModel, null,
				BowlingShell.TableSurface.GetNodeMatrix("menu_pin3"));
			
			// draw avatar
			BowlingShell.RenderAvatars(gameTime);
			
			// draw translucent elements
			N3DActor.RenderTranslucentActors(gameTime);
			// Translucent actors are drawn last, just before End, after all opaque geometry.
			Renderer.End();
		}
	}
}
