/*
 * Extends the puzzle game with a level-editing mode. While IsEditing is set, Update steps only the
 * physics space and the actors and skips the base game logic. RenderScene adds debug lines for the
 * flick-zone edge and for the selected prop's footprint. SelectProp casts a screen ray against
 * each prop's transformed bounding box, and callers can store the picked prop in SelectedProp so
 * it is highlighted. The game is a single-round Editor mode that goes back to Aiming on every
 * reset.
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
	using BEPUphysics.Entities;
	using BEPUphysics.MathExtensions;

	using ShuffleBowling.Game.Props;

	/// <summary>
	/// Level editor extension for PuzzleGame
	/// </summary>
	public class EditorGame : PuzzleGame {
		/* Global Properties */
		public bool IsEditing { get; set; }
		public Prop SelectedProp { get; set; }
		private Rectangle outOfBounds;

		public EditorGame(BowlingShell shell ) : base( shell ) {
			m_numRounds = 1;
			Mode = GameMode.Editor;
		}

		public override void Initialize () {
			base.Initialize();
			// The rectangle lies in the table's X–Z plane. X spans the full table width centred on
			// 0, Y holds the Z of the near edge (FLICK_ZONE_LENGTH in front of TableFrontZ), and
			// Height is that length.
			outOfBounds = new Rectangle( -TableWidth/2f, TableFrontZ-FLICK_ZONE_LENGTH, TableWidth, FLICK_ZONE_LENGTH );
		}

		public override void Reset ( bool fullReset ) {
			base.Reset( fullReset );
			if ( fullReset )
				ResetScore();

			// Forces Aiming after the base reset, whatever state the base left behind.
			State = GameState.Aiming;
		}

		protected override void OnGameFinished () {
			// Only records the star rating. PuzzleGame's finishing work (cash, achievements, saved
			// stars, leaderboard) is not run, because base is not called.
			Stars = CalculateStars();
		}


		/// <summary>
		/// Selects the first prop whose transformed bounding box is hit by the
		/// ray through the given point on screen.
		/// </summary>
		public Prop SelectProp ( float screenX, float screenY ) {
			var ray = Noodles.N3D.Renderer.GetRay( new Vector2() { X = screenX, Y = screenY } );

			Prop nearest = null;
			float nearestDist = int.MaxValue;

			for ( int i = 0; i < Props.Count(); ++i ) {
				var prop = Props[ i ];
				
				var box = prop.Model.GetBoundingBox();
				var matrix = prop.GetTransform();

				box.Min = Vector3.Transform( box.Min, matrix );
				box.Max = Vector3.Transform( box.Max, matrix );

				float dist = ray.Intersects( box );
				// Only distances of zero or more count as hits. The loop stops at the first hit,
				// so the result is the earliest hit prop in Props order, or null if none is hit.
				if ( dist >= 0 && dist < nearestDist ) {
					nearestDist = dist;
					nearest = prop;
					break; // just return the front
				}
			}

			return nearest;
		}


		#region Overrides

		public override void Update ( GameTime gameTime ) {
			// Clearing m_isPaused on every frame keeps the editor game running even if something
			// paused it in between.
			m_isPaused = false;

			if ( !IsEditing ) { base.Update( gameTime ); return; }

			// Converts elapsed milliseconds to seconds for the physics step, e.g. 16 becomes
			// 0.016.
			float delta = gameTime.ElapsedGameTime() / 1000f;
			Space.Update( delta );

			N3DActor.UpdateActors( gameTime );
		}

		public override void Render ( Graphics graphics, GameTime gameTime ) {
			base.Render( graphics, gameTime );
		}

		protected override void RenderScene ( Graphics graphics, GameTime gameTime ) {
			base.RenderScene( graphics, gameTime );

			// Debug lines sit 0.01 above the table surface so they are drawn over it rather than
			// inside it.
			float y = TableSurfaceY+0.01f;
			if ( IsEditing ) {
				Noodles.Color red = new Noodles.Color(1f,0f,0f);
				// Only the near edge of the out-of-bounds rectangle is drawn, at the Z where the
				// flick zone begins.
				var v1 = new Vector3(outOfBounds.X, y, outOfBounds.Y);
				var v2 = new Vector3(outOfBounds.X+outOfBounds.Width, y, outOfBounds.Y);
				Noodles.N3D.Renderer.DrawLine( v1, v2, red );
			}
			if ( SelectedProp != null ) {
				var prop = SelectedProp;

				var box = prop.Model.GetBoundingBox();
				// The box is flattened onto the table at height y, and a green line drops from the
				// prop's position down to Y 0.
				var matrix = prop.GetWorldTransform();

				box.Min = Vector3.Transform( box.Min, matrix );
				box.Max = Vector3.Transform( box.Max, matrix );

				DrawRectangle( box, y, Color.Green );

				var bot = new Vector3(SelectedProp.Position.X, 0f, SelectedProp.Position.Z);
				Noodles.N3D.Renderer.DrawLine( SelectedProp.Position, bot, Color.Green );
			}
		}

		private void DrawRectangle ( BoundingBox box, float y, Noodles.Color color ) {
			Noodles.N3D.Renderer.DrawLine( new Vector3( box.Min.X, y, box.Min.Z ), new Vector3( box.Min.X, y, box.Max.Z ), color );
			Noodles.N3D.Renderer.DrawLine( new Vector3( box.Min.X, y, box.Max.Z ), new Vector3( box.Max.X, y, box.Max.Z ), color );

			Noodles.N3D.Renderer.DrawLine( new Vector3( box.Max.X, y, box.Max.Z ), new Vector3( box.Max.X, y, box.Min.Z ), color );
			Noodles.N3D.Renderer.DrawLine( new Vector3( box.Max.X, y, box.Min.Z ), new Vector3( box.Min.X, y, box.Min.Z ), color );
		}

		/// <summary>
		/// Treats rect.Y and rect.Height as Z values and draws the four edges at height y.
		/// </summary>
		private void DrawRectangle ( Rectangle rect, float y, Noodles.Color color ) {
			Noodles.N3D.Renderer.DrawLine( new Vector3( rect.X, y, rect.Y ), new Vector3( rect.X+rect.Width, y, rect.Y ), color );
			Noodles.N3D.Renderer.DrawLine( new Vector3( rect.X+rect.Width, y, rect.Y ), new Vector3( rect.X+rect.Width, y, rect.Y+rect.Height ), color );
			Noodles.N3D.Renderer.DrawLine( new Vector3( rect.X+rect.Width, y, rect.Y+rect.Height ), new Vector3( rect.X, y, rect.Y+rect.Height ), color );
			Noodles.N3D.Renderer.DrawLine( new Vector3( rect.X, y, rect.Y+rect.Height ), new Vector3( rect.X, y, rect.Y ), color );
		}

		#endregion
	}
}
