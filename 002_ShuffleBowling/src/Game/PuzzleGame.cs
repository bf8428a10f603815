/*
 * Runs a challenge level as a single round. Flicked pucks score the value of the goal zone that
 * contains them, and collected coins add a fixed bonus; all these values are read from game
 * parameters in Initialize. OnPropAdded sorts loaded props into the Goals and Coins lists that
 * scoring and Reset use. At the end, the score becomes 0–3 stars, cash and achievements are
 * awarded, and the best stars per level are saved. The star total over all levels goes to a
 * leaderboard when it beats the stored best.
 */
namespace ShuffleBowling.Game {
	using System;
	using System.Linq;

	using Noodles;
	using Noodles.IO;
	using Noodles.Collections;
	using Noodles.Rendering;

	using Noodles.N3D;
	using Noodles.Game;


	using BEPUphysics;
	using BEPUphysics.Collidables;
	using BEPUphysics.Entities;
	using BEPUphysics.MathExtensions;

	using ShuffleBowling.Game.Props;


	public class PuzzleGame : ShuffleGame {
		/* Constants */
		public const int NUM_LEVELS = 36;
		/// <summary>
		/// 36 levels at 12 per page make 3 pages, which matches the key format built in
		/// OnGameFinished.
		/// </summary>
		public const int LEVELS_PER_PAGE = 12;

		/* Properties */
		public int Stars { get; protected set; }
		public int PointsNeeded { get; protected set; }

		/* Fields */
		public int THREE_STAR_THRESHOLD;
		public int TWO_STAR_THRESHOLD;
		public int ONE_STAR_THRESHOLD;
		public int COIN_SCORE_VALUE;
		public int ZONE_1_VALUE;
		public int ZONE_2_VALUE;
		public int ZONE_3_VALUE;

		public List<GoalZone> Goals;
		public List<Coin> Coins;


		public PuzzleGame ( BowlingShell shell ) : base( shell ) {
			m_numRounds = 1;
			Mode = GameMode.Challenge;
			State = GameState.Aiming;
			Goals = new List<GoalZone>();
			Coins = new List<Coin>();
		}


		protected override void OnLoadState ( Dictionary<string, string> settings ) {
			base.OnLoadState( settings );
			// Reading fails with an exception if either key is missing or not an integer. These
			// are the keys OnSaveState writes.
			BowlingShell.CurrentChallengeLevel = int.Parse( settings[ "level" ] );
			BowlingShell.CurrentChallengePage = int.Parse( settings[ "page" ] );
		}

		protected override void OnSaveState ( Dictionary<string, string> settings ) {
			base.OnSaveState( settings );
			// Dictionary.Add throws if the key is already present.
			settings.Add( "level", BowlingShell.CurrentChallengeLevel.ToString() );
			settings.Add( "page", BowlingShell.CurrentChallengePage.ToString() );
		}


		/* Methods */
		public override void Initialize () {
			base.Initialize();

			// Each float parameter is truncated to int, e.g. 2.9 becomes 2. These fields stay zero
			// until Initialize runs.
			THREE_STAR_THRESHOLD = (int)BowlingShell.GetParameterAsFloat( "three_star_threshold" );
			TWO_STAR_THRESHOLD = (int)BowlingShell.GetParameterAsFloat( "two_star_threshold" );
			ONE_STAR_THRESHOLD = (int)BowlingShell.GetParameterAsFloat( "one_star_threshold" );
			COIN_SCORE_VALUE = (int)BowlingShell.GetParameterAsFloat( "coin_score_value" );
			ZONE_1_VALUE = (int)BowlingShell.GetParameterAsFloat( "zone_1_value" );
			ZONE_2_VALUE = (int)BowlingShell.GetParameterAsFloat( "zone_2_value" );
			ZONE_3_VALUE = (int)BowlingShell.GetParameterAsFloat( "zone_3_value" );

			SetTableFriction( 0.8f, 0.82f );

			Decals = null;
		}

		public override void Clear () {
			base.Clear();
			Goals.Clear();
			Coins.Clear();
		}

		public override bool IsAiming () {
			// A finger still on the screen keeps the game from reporting that it is aiming.
			return State == GameState.Aiming && touchInput.GetState().Count() == 0;
		}

		protected override void OnGameFinished () {
			Analytics.ChallengeCompleted( LoadedConfig, Score ); // Analytics

			// Read before saving, so the stored stars for this level only ever rise.
			var lastStars = PersistentSettings.GetInt( LoadedConfig );
			Stars = CalculateStars();

			// award cash
			BowlingShell.AwardCash( (int)( Score * BowlingShell.GetParameterAsFloat( "challenge_cash_multiplier" ) ) );

			PointsNeeded = 0;
			// PointsNeeded is the threshold for the next star, e.g. a 1-star result needs
			// TWO_STAR_THRESHOLD. With 3 stars it stays 0.
			switch ( Stars ) {
			case 0: PointsNeeded = ONE_STAR_THRESHOLD; break;
			case 1: PointsNeeded = TWO_STAR_THRESHOLD; break;
			case 2: PointsNeeded = THREE_STAR_THRESHOLD; break;
			}

			// award achievement if 3 stars
			if ( Stars == 3 )
				BowlingShell.AwardAchievement( "challenger" );

			// award persistent settings if stars > last stars
			if ( Stars > lastStars ) {
				PersistentSettings.SetInt32( LoadedConfig, Stars );
				PersistentSettings.Syncronize();
			}

			// check for conqueror achievement
			int totalStars = 0;
			bool allLevelsPlayed = true;

			// Keys take the form "page-level" with a 1-based page and a 0-based level; e.g. i = 13
			// gives page 1, level 1 and the key "2-1". Only stars saved under LoadedConfig values
			// of this form are counted.
			for ( int i = 0; i < NUM_LEVELS; ++i ) {
				int page = i / LEVELS_PER_PAGE;
				int level = i % LEVELS_PER_PAGE;
				string key = string.Format("{0}-{1}", page+1, level );

				var result = PersistentSettings.GetInt( key );
				// Zero stars are never saved, because only results above the previous best are
				// written, so a level finished with 0 stars counts as unplayed.
				if ( result == 0 ) allLevelsPlayed = false;
				totalStars += result;
			}

			if ( allLevelsPlayed ) {
				BowlingShell.AwardAchievement( "conqueror" );
			}

			// check for challenge master
			if ( totalStars == (NUM_LEVELS*3) ) {
				BowlingShell.AwardAchievement( "challenge_master" );
			}


			// submission to leaderboard the persistent stars total for challenges is bigger than existing
			var bestTotal = PersistentSettings.GetInt( "total_stars" );
			// The leaderboard gets the overall star total, not this level's score, and only when
			// the total beats the stored best.
			if ( totalStars > bestTotal ) {
				PersistentSettings.SetInt32( "total_stars", totalStars );
				PersistentSettings.Syncronize();

				XnaGame.SendToLeaderboard( new LeaderboardItem( BowlingShell.LeaderboardChallenge ) {
					Rating = totalStars, Score = totalStars
				} );
			}
		}


		public int CalculateStars () {
			// Thresholds are checked from the highest down, so the first one met wins; e.g.
			// thresholds of 100, 200 and 300 with a score of 250 give 2.
			if ( Score >= THREE_STAR_THRESHOLD ) return 3;
			if ( Score >= TWO_STAR_THRESHOLD ) return 2;
			if ( Score >= ONE_STAR_THRESHOLD ) return 1;
			return 0;
		}


		/// <summary>
		/// Left empty, and base is not called, so no base puck damping runs in challenges.
		/// </summary>
		protected override void UpdatePuckDamping () {
		}

		protected override void OnPuckFlicked () {
			base.OnPuckFlicked();
			// Timeouts are in milliseconds; a skip waits longer than a flick.
			m_actionTimeout = 2200;
		}

		protected override void OnSkip () {
			// Base OnSkip is not called; only the longer timeout is set.
			m_actionTimeout = 3200;
		}


		protected override void OnPropAdded ( Prop prop ) {
			base.OnPropAdded( prop );

			switch ( prop.Name ) {
			case "coin":
				// Props named "coin" must be Coin, and the zone names must be GoalZone, since they
				// are cast directly. Each "_sm" variant gets the same value as its full-size zone.
				Coins.Add( (Coin)prop );
				break;

			case "zone1":
			case "zone1_sm":
				((GoalZone)prop).Value = ZONE_1_VALUE;
				Goals.Add( (GoalZone)prop );
				break;

			case "zone2":
			case "zone2_sm":
				((GoalZone)prop).Value = ZONE_2_VALUE;
				Goals.Add( (GoalZone)prop );
				break;

			case "zone3":
			case "zone3_sm":
				((GoalZone)prop).Value = ZONE_3_VALUE;
				Goals.Add( (GoalZone)prop );
				break;
			}
		}


		protected override void OnCoinCollected ( Coin coin ) {
			// Each coin scores only once, because Coin ignores collisions after IsCollected is
			// set.
			Score += COIN_SCORE_VALUE;
			BowlingShell.PlaySound( "coin_pickup", 1.0f );
		}


		public override void Reset ( bool resetAll ) {
			// This runs before base.Reset, so whatever that reset does sees the coins uncollected
			// and the walls restored.
			if ( resetAll ) {
				// uncollect coins
				for ( int i = 0; i < Coins.Count(); ++i )
					Coins[i].IsCollected = false;

				// raise drop walls, lower raise walls
				for ( int i = 0; i < Props.Count(); ++i ) {
					if ( Props[i] is DropWall )
						((DropWall)Props[i]).RaiseWall();

					if ( Props[i] is RaiseWall )
						((RaiseWall)Props[i]).Lower();
				}
			}

			base.Reset( resetAll );
		}

		protected override void OnUpdate ( GameTime gameTime ) {
			base.OnUpdate( gameTime );
		}


		/// <summary>
		/// Goals are checked in list order, so when zones overlap the first one loaded wins. -1
		/// means the puck is in no zone.
		/// </summary>
		public override int GetPuckValue ( Prop puck ) {
			for ( int i = 0; i < Goals.Count(); ++i ) {
				var goal = Goals[ i ];
				if ( goal.ContainsProp( puck ) ) return goal.Value;
			}

			return -1;
		}

		protected override void OnPlayerScore ( int playerId, int value ) {
			switch ( value ) {
			// Any scored value other than 2, 3 or 4 awards no cash.
			case 2: AwardCash( 25 ); break;
			case 3: AwardCash( 50 ); break;
			case 4: AwardCash( 100 ); break;
			}
		}


		public override void HandleInput ( GameTime gameTime ) {
			base.HandleInput( gameTime );
			
			touchInput.GetState();
		}
	}
}
