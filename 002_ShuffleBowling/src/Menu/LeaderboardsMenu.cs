/*
 * Shows three leaderboards (bowling, shuffleboard and challenge) as swipeable panels. Initialize
 * subscribes to the static retrieval event and requests each board with a count of 50. Each
 * response fills its panel through DisplayLeaderboard; if none arrives within the timeout, all
 * three panels show error text. A horizontal drag past a threshold moves the current panel, and on
 * release a move beyond a quarter of the width cycles to the neighbouring panel; otherwise the
 * panel eases back to the centre. Finished must run to remove the event handler.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;

using Noodles;
using Noodles.FengShui;
using Noodles.Game;
using Noodles.Input;
using Noodles.Collections;

namespace ShuffleBowling.Menu
{
	public class LeaderboardsMenu : BowlingMenu
	{
		/// <summary>
		/// In seconds, since Update subtracts elapsed milliseconds divided by 1000.
		/// </summary>
		public const float LEADERBOARD_TIMEOUT_DELAY = 45;
		/// <summary>
		/// Pixels of horizontal movement a touch must build up before the panel starts to follow
		/// it.
		/// </summary>
		public const float TOUCH_DRAG_THRESHOLD = 60;
		
		private delegate void UpdateLeaderBoardEvent(MenuItem item, List <LeaderboardItem> items);
		
		/// <summary>
		/// Movement accumulated since the touch went down; it stops growing once it passes the
		/// threshold.
		/// </summary>
		private float m_dragDx;
		private MenuItem m_leaderboardsItem;
		private MenuItem m_currentLeaderboard;
		private TouchDevice m_touchDevice;
		/// <summary>
		/// Set when the timeout fires; any later response is then ignored, so it cannot replace the
		/// error text.
		/// </summary>
		private bool m_hasTimedOut;
		/// <summary>
		/// Countdown to the timeout; the first response from any board sets it to -1, which stops
		/// the countdown for all three panels.
		/// </summary>
		private float m_timeoutDelay;
		
		public LeaderboardsMenu(BowlingMenuSystem parent) : base (parent)
		{
			m_touchDevice = InputManager.GetTouchInput();
		}
		
		public override void Initialize()
		{
			base.Initialize();
			
			m_leaderboardsItem = Items["leaderboards"];
			m_hasTimedOut = false;
			m_timeoutDelay = LEADERBOARD_TIMEOUT_DELAY;
			
			// hook into leaderboard management
			XnaGame.LeaderboardRetrieved += XnaGame_LeaderboardRetrieved;
			XnaGame.GetLeaderboardAsync(BowlingShell.LeaderboardBowling, 50);
			XnaGame.GetLeaderboardAsync(BowlingShell.LeaderboardShuffle, 50);
			XnaGame.GetLeaderboardAsync(BowlingShell.LeaderboardChallenge, 50);
			
			// The bowling panel is shown first, and swipes start from it.
			m_currentLeaderboard = m_leaderboardsItem.children["bowling"];
		}
		
		public override void Finished()
		{
			base.Finished();
			
			// The event is static, so without this the finished menu would keep receiving
			// leaderboard results.
			XnaGame.LeaderboardRetrieved -= XnaGame_LeaderboardRetrieved;
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		
			if (m_timeoutDelay > 0)
			{
				m_timeoutDelay -= gameTime.ElapsedGameTime() / 1000.0f;
				if (m_timeoutDelay <= 0)
				{
					m_hasTimedOut = true;
					
					// A null list makes DisplayLeaderboard show the ERROR_NOLIVE text on each
					// panel.
					DisplayLeaderboard(
						m_leaderboardsItem.children["bowling"],
						null);
					DisplayLeaderboard(
						m_leaderboardsItem.children["shuffleboard"],
						null);
					DisplayLeaderboard(
						m_leaderboardsItem.children["challenge"],
						null);
				}
			}
			
			// gesture support
			TouchCollection touchState = m_touchDevice.GetState();
			
			if (touchState.Count() > 0)
			{
				// Only the first touch point drives the gesture.
				TouchLocation touch = touchState.Get(0);

				switch (touch.State)
				{
				case TouchState.Pressed:
					m_dragDx = 0;
					break;
				
				case TouchState.Moved:
					float dx = touch.X - touch.PreviousX;
					
					// Example: three moves of 25 pixels each only accumulate, reaching 75; from
					// the fourth move on, the panel shifts by each move's dx.
					if (System.Math.Abs(m_dragDx) > TOUCH_DRAG_THRESHOLD)
					{
						m_currentLeaderboard.x += (int) dx;
					}
					else
					{
						m_dragDx += dx;
					}
					
					break;
				
				case TouchState.Released:
					
					m_dragDx = 0;

					// if the leaderboard was dragged far enough, cycle to the next one
					
					if (m_currentLeaderboard.x < (-Width / 4))
					{
 						// Example: with a width of 480 the bound is 120, so a panel released at x
 						// = -130 is replaced by the next one from the right, while one at x = 100
 						// stays and eases back.
 						CycleFromRight();
					}
					else if (m_currentLeaderboard.x > (Width / 4))
					{
 						CycleFromLeft();
					}
					
					break;
				}
			}
			else
			{
				// Easing back runs only while no finger is down and the panel is Active.
				if (m_currentLeaderboard.state == MenuItemState.Active)
				{
					int targetX = 0;
					float diffX = (targetX - m_currentLeaderboard.x);
					
					// Each frame closes a quarter of the gap, e.g. x=100 moves to 75, from either
					// side. Within 4 of the centre the quarter step is under a pixel, so it snaps.
					m_currentLeaderboard.x += (int) (diffX * 0.25f);
					
					if (System.Math.Abs(diffX) < 4)
					{
						m_currentLeaderboard.x = targetX;
					}
				}
			}
			
		}
		
		/// <summary>
		/// Slides the current panel off toward the right and brings the previous panel in from the
		/// left edge, stepping from bowling to challenge to shuffleboard and back to bowling.
		/// </summary>
		private void CycleFromLeft()
		{
			m_currentLeaderboard.TransitionTo(TransitionEffect.SlideOff, Width, m_currentLeaderboard.getY(), 0, 300);
			
			switch (m_currentLeaderboard.name)
			{
			case "bowling":
				m_currentLeaderboard = m_leaderboardsItem.children["challenge"];
				break;
				
			case "shuffleboard":
				m_currentLeaderboard = m_leaderboardsItem.children["bowling"];
				break;
				
			case "challenge":
				m_currentLeaderboard = m_leaderboardsItem.children["shuffleboard"];
				break;
			}
			
			m_currentLeaderboard.visible = true;
			// The incoming panel starts one full panel width off-screen to the left, so its slide
			// to 0 enters from that side.
			m_currentLeaderboard.x = -m_currentLeaderboard.getWidth();
			m_currentLeaderboard.TransitionTo(TransitionEffect.SlideOff, 0, m_currentLeaderboard.getY(), 150, 300);
		}
		
		/// <summary>
		/// Mirrors CycleFromLeft: the panel leaves to the left and the next one enters from x =
		/// Width, stepping from bowling to shuffleboard to challenge and back to bowling.
		/// </summary>
		private void CycleFromRight()
		{
			m_currentLeaderboard.TransitionTo(TransitionEffect.SlideOff, -m_currentLeaderboard.getWidth(), m_currentLeaderboard.getY(), 0, 300);
			
			switch (m_currentLeaderboard.name)
			{
			case "bowling":
				m_currentLeaderboard = m_leaderboardsItem.children["shuffleboard"];
				break;
				
			case "shuffleboard":
				m_currentLeaderboard = m_leaderboardsItem.children["challenge"];
				break;
				
			case "challenge":
				m_currentLeaderboard = m_leaderboardsItem.children["bowling"];
				break;
			}
			
			m_currentLeaderboard.visible = true;
			m_currentLeaderboard.x = Width;
			m_currentLeaderboard.TransitionTo(TransitionEffect.SlideOff, 0, m_currentLeaderboard.getY(), 150, 300);
		}

		// we're waiting for us to retrieve leaderboards
		private void XnaGame_LeaderboardRetrieved(LeaderboardIdentity identity,
			List <Noodles.Game.LeaderboardItem> items)
		{
			// if we've timed out, we shouldn't pop in any leaderboard info
			if (m_hasTimedOut) return;

			m_timeoutDelay = -1;
			
			// The identity decides which panel gets the items; unmatched identities are ignored.
			if (identity.Equals(BowlingShell.LeaderboardBowling))
			{
				DisplayLeaderboard(m_leaderboardsItem.children["bowling"], items);
			}
			else if (identity.Equals(BowlingShell.LeaderboardShuffle))
			{
				DisplayLeaderboard(m_leaderboardsItem.children["shuffleboard"], items);
			}
			else if (identity.Equals(BowlingShell.LeaderboardChallenge))
			{
				DisplayLeaderboard(m_leaderboardsItem.children["challenge"], items);
			}
		}

		
		public override bool HandleAction(MenuItem item, string action)
		{
			switch (action)
			{
			// "cycle_left" moves panels leftward, so the next panel comes in from the right.
			case "cycle_left":
				CycleFromRight();
				return true;
				
			case "cycle_right":
				CycleFromLeft();
				return true;
			}
			
			return base.HandleAction(item, action);
		}
		
		/// <summary>
		/// Rebuilds a panel's rows from scratch. The first child of the scroll box is kept as the
		/// row template and every other row is dropped, so repeated calls do not stack duplicates.
		/// The spinner is hidden in every case. Null items show ERROR_NOLIVE, an empty list shows
		/// ERROR_NOFRIENDS, and otherwise there is one cloned row per entry.
		/// </summary>
		public void DisplayLeaderboard(MenuItem leaderboardItem,
			List<LeaderboardItem> items)
		{
			MenuItem errorItem = leaderboardItem.children["error"];
			MenuItem scrollBox = leaderboardItem.children["scrollbox"];
			MenuItem itemTemplate = scrollBox.children[0];
			
			scrollBox.children.Clear();
			scrollBox.children.Add(itemTemplate);
			
			// hide the spinner
			leaderboardItem.children["spinner"].visible = false;
			
			if (items == null)
			{
				errorItem.text = BowlingShell.Text["ERROR_NOLIVE"];
				errorItem.Prepare();
				errorItem.visible = true;
			}
			else if (items.Count() == 0)
			{
				errorItem.text = BowlingShell.Text["ERROR_NOFRIENDS"];
				errorItem.Prepare();
				errorItem.visible = true;
			}
			else
			{
				errorItem.visible = false;
				
				int offsetY = 0;
				
				for (int i=0; i < items.Count(); i++)
				{
					MenuItem leader = itemTemplate.Clone(this);
					leader.children["rank"].text = items[i].Rank.ToString();
					leader.children["gamertag"].text = items[i].Gamertag;
					leader.children["score"].text = items[i].Score.ToString();
					
					// Rows stack down from the template's position with a 6 pixel gap; with
					// 40-pixel rows they land at offsets 0, 46 and 92.
					leader.y += offsetY;
					leader.visible = true;
					
					offsetY += leader.height + 6;
					scrollBox.children.Add(leader);
					scrollBox.Show(0);
				}
			}
				
			// Prepare runs once the row list is final, including when only the template remains.
			scrollBox.Prepare();
		}
	}
}
