/*
 * Shows the challenge levels as a paged grid. Changing page takes two steps. DisplayPage records
 * m_nextPage and hides the scrollbox, and Update waits until the scrollbox is invisible and hidden
 * before InitializePage rebuilds it and shows it again. InitializePage clones "baseitem" into one
 * tile per level and unlocks them in order. A tile is enabled only if the page's star requirement
 * is met and every earlier tile on the page has at least one star. Picking a level stores its
 * index within the page, the page and the config name for loading.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Noodles;
using Noodles.Game;
using Noodles.FengShui;
using Noodles.IO;


namespace ShuffleBowling.Menu
{
	public class LevelSelectMenu : BowlingMenu
	{
		public const int MARGIN = 12;
	
		public LevelSelectMenu( BowlingMenuSystem parent )
			: base( parent )
		{			
			m_numPages = 3;
			m_nextPage = -1;
			m_page = PersistentSettings.GetInt( "challenge_page" );
			// The saved page is clamped to 0..2; Initialize replaces it with the shell's current
			// page.
			m_page = Noodles.Math.Clamp( m_page, 0, m_numPages - 1 );
		}	

		public override void Initialize()
		{
			base.Initialize();
			
			m_scrollbox = Items[ "scrollbox" ];
			
			// Cache page
			m_page = BowlingShell.CurrentChallengePage;
			
			InitializePage( m_page );
		}
		
		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );
			
			// Shuffle pages
			if ( m_scrollbox.visible == false &&
				m_scrollbox.state == MenuItemState.Hidden &&
				m_nextPage != -1 )
			{
				m_page = m_nextPage;
				m_nextPage = -1;
				
				InitializePage( m_page );				
			}
		}

		public void DisplayPage( int page )
		{
			// Hide errors
			if ( Items[ "error" ].IsShown() )
			{
				Items[ "error" ].Hide( 0 );
			}
			
			// Page in range
			if ( page >= 0 && page < m_numPages )
			{
				// Out-of-range pages are ignored, so pressing left on page 0 only hides the error.
				m_nextPage = page;
				m_scrollbox.Hide( 0 );
			}
		}

		private void InitializePage( int page )
		{
			MenuItem baseItem = Items[ "baseitem" ];
			m_scrollbox.children.Clear();
	
	
			// Required stars
			int stars = BowlingShell.StarsNeededForLevel( m_page + 1 );
			
			// Initialize
			bool initialized = stars <= 0;
			bool unlocked = initialized;
			int row = 0;
			int col = 0;
			// Integer division gives whole tiles per row; a width of 600 with tiles 100 wide fits
			// 600 / 112 = 5.
			int perrow = m_scrollbox.getWidth() / ( baseItem.width + MARGIN );	
			for ( int c = 0; c < Game.PuzzleGame.LEVELS_PER_PAGE; ++c )
			{
				// The loop stops at NUM_LEVELS, so the last page can have fewer tiles.
				int challenge = page * Game.PuzzleGame.LEVELS_PER_PAGE + c;
				
				// Done with this page?
				if ( challenge >= Game.PuzzleGame.NUM_LEVELS )
				{
					break;
				}		

				// Config name
				string configName = String.Format( "{0}-{1}", page + 1, c );

				// Create item
				MenuItem item = AddConfigToList
					( m_scrollbox, baseItem, configName, c, row, col, unlocked );
				// Transition delays grow by 50 per tile so the tiles animate in sequence.
				item.trans_in_delay = c * 50;
				item.trans_out_delay = c * 50;
				
				// Goto next col
				if ( ++col >= perrow )
				{
					col = 0;
					++row;
				}
				
				int c_stars = PersistentSettings.GetInt( configName );
				// Clearing unlocked after this tile is created locks only the tiles after it.
				if ( c_stars <= 0 )
				{
					unlocked = false;
				}
			}
	
	
			// Does not satisfy requirements
			if ( !initialized )
			{
				Items[ "error" ].children[ "count" ].text = stars.ToString();
				Items[ "error" ].Prepare();
				Items[ "error" ].Show( 0 );
			}
			
			
			// Arrows
			Items[ "btn_left" ].visible = ( page > 0 );
			// Arrows are hidden at the first and last pages.
			Items[ "btn_right" ].visible = ( page < m_numPages - 1 );
			
			m_scrollbox.Measure();
			m_scrollbox.Show( 0 );
		}
		
		private MenuItem AddConfigToList( MenuItem scrollbox, MenuItem baseItem, string name,
			int index, int row, int col, bool isUnlocked )
		{
			// Clone item
			BowlingMenuItem item = ( BowlingMenuItem )baseItem.Clone( this );
			item.IntValue = index;
			item.visible = true;
			// With tiles 100 by 80, row 1 and column 2 give y = 92 and x = 224.
			item.y = row * ( baseItem.height + LevelSelectMenu.MARGIN );
			item.x = col * ( baseItem.width + LevelSelectMenu.MARGIN );

			// Set name
			item.children[ "text" ].text = name;
			item.Tag = name;

			// Set color
			MenuItem tile = item.children[ "tile" ];
			for ( int c = 0; c < tile.children.Count; ++c )
			{
				tile.children[ c ].color = BowlingShell.AccentColor;
			}

			if ( isUnlocked )
			{
				item.enabled = true;

				// Get stars completed
				int stars = PersistentSettings.GetInt( name );
				MenuItem ministars = item.children[ "stars" ];
				// The star count is clamped to frames 0 through 3.
				ministars.initial_frame = Noodles.Math.Clamp( stars, 0, 3 );
				ministars.frame = ministars.initial_frame;
			}
			else
			{			
				item.children[ "stars" ].visible = false;
				item.enabled = false;
				
				// Sets the last tile darker
				tile.children[ tile.children.Count - 1 ].color = new Color( Color.Black, 0.50f );
			}
			
			item.Prepare();

			// Add to scrollbox
			scrollbox.children.Add( item );
			return item;
		}	
	
		public override bool HandleAction( MenuItem item, string action )
		{
			bool handled = base.HandleAction( item, action );
			
			switch ( action )
			{
			case "left": DisplayPage( m_page - 1 ); break;
			case "right": DisplayPage( m_page + 1 ); break;
			case "set loading": 
				// IntValue holds the index within the page, not the global level number.
				BowlingShell.CurrentChallengeLevel = ( ( BowlingMenuItem )item ).IntValue;
				BowlingShell.CurrentChallengePage = m_page;
				PersistentSettings.SetInt32( "challenge_page", m_page );
				PersistentSettings.Syncronize();
				LoadingMenu.ConfigName = ( string )item.Tag;
				break;
			}
			
			return handled;
		}
		
		private int m_page;
		private int m_nextPage;
		private int m_numPages;
		
		private MenuItem m_scrollbox;
	}

}
