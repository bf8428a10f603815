/*
 * Runs a free-practice mode in which the player flicks pucks one after another with sound turned
 * off. Initialize sets up the physics space so that pucks in the puck group ignore each other and
 * steps run at 120 Hz, and it creates the Pucks list. On each flick, OnPuckFlicked moves the
 * active puck into Pucks and Props, spawns a replacement and keeps at most PUCK_LIMIT flicked
 * pucks. Reset(true) destroys every flicked puck and spawns a fresh active one, so Initialize must
 * run before it.
 */
using System;
using BEPUphysics.CollisionRuleManagement;
using Noodles;
using Noodles.Collections;
using Noodles.Game;
using ShuffleBowling.Game.Props;
using Noodles.IO;


namespace ShuffleBowling.Game
{	

	public class PracticeGame : BaseGame
	{
		/// <summary>
		/// Each flick beyond this count destroys the oldest puck; with 21 in the list, the one at
		/// index 0 goes.
		/// </summary>
		private const int PUCK_LIMIT = 20;
		
								
		public PracticeGame( BowlingShell shell )
			: base( shell )
		{
			Mode = GameMode.Practice;
			State = GameState.Aiming;
		}
		
		public override void Initialize()
		{
			base.Initialize();
		
			m_soundEnabled = false;
		
			// Pucks don't collide with each other
			CollisionRules.CollisionGroupRules.Add( new CollisionGroupPair( m_puckGroup, m_puckGroup ), CollisionRule.NoBroadPhase );
						
			// Simulation setup
		    Space.TimeStepSettings.TimeStepDuration = 1.0f / 120.0f;
		    // At 1/120 s per step, five steps cap the simulated time at about 42 ms per frame.
		    Space.TimeStepSettings.MaximumTimeStepsPerFrame = 5;
		    
		    // Load puck
		    LoadModel( "puck" );

			Pucks = new List< DynamicProp >();

			// Table friction
			SetTableFriction( 0.32f, 0.44f );
		}
		
		public override void NewGame()
		{
			// Reset(false) leaves existing pucks alone but re-enables physics and resets the
			// camera.
			ActivePuck = CreateNewPuck();
			Reset( false );			
		}
		
		public override bool IsAiming()
		{
			// The player counts as aiming only while no touches are active.
			return ( touchInput.GetState().Count() == 0 );
		}
		
		public override void Reset( bool resetAll )
		{
			PhysicsEnabled = true;
			if ( resetAll )
			{
				// Clear all toggle pucks
				for ( int c = 0; c < Pucks.Count(); ++c )
				{
					DestroyProp( Pucks[ c ] );
				}
				Pucks.Clear();
				
				// Clear all props
				Props.Clear();
				
				// Clear active puck
				if ( ActivePuck != null )
				{
					DestroyProp( ActivePuck );
				}
				
				ActivePuck = CreateNewPuck();
			}
			base.Reset( resetAll );

			// Camera
			CurrentCamera.Detach();
			ResetCamera();
		}

        public override void HandleInput( GameTime gameTime )
        {
            // Camera input is handled only when puck input did not consume the frame.
            if ( !HandlePuckInput( gameTime ) )
            {
                HandleCameraInput( gameTime, CameraConstraints.Aiming );
            }
        }
		
		
		protected override void OnPuckFlicked()
		{
			// Set puck to real collision group
			ActivePuck.Body.CollisionInformation.CollisionRules.Group = m_puckGroup;
			
			// Add to our list of pucks
			Pucks.Add( ActivePuck );
			Props.Add( ActivePuck );

			// Fetch a new puck
			ActivePuck = CreateNewPuck();
			
			// Trim the puck list
			while ( Pucks.Count() > PUCK_LIMIT )
			{
				// Props is trimmed at index 0 alongside Pucks because both lists receive each
				// flicked puck in the same order.
				DestroyProp( Pucks[ 0 ] );
				Pucks.RemoveAt( 0 );
				Props.RemoveAt( 0 );
			}
		}

		
		// Props
		public List< DynamicProp > Pucks;
	}
}
