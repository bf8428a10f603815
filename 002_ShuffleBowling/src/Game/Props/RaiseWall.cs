/*
 * A wall that starts lowered and raises itself once a puck has passed over it. Initialize builds a
 * static triangle mesh from the model's "dropwall_door" node for the wall surface. It also builds
 * a Box trigger sized to that node's bounds. When a Puck stops touching the trigger while the wall
 * is down, a 0.1 s delay starts. When the delay runs out, Raise sets the target height to 0 and
 * takes the trigger out of the space. Update eases the wall height toward its target, moves the
 * mesh through OnUpdateTransform and offsets the model node to match. The height is also carried
 * through replay state and save-state values.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.BroadPhaseSystems;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Noodles;
using Noodles.Collections;
using Noodles.Game;
using Noodles.N3D;
using Noodles.Input;


namespace ShuffleBowling.Game.Props
{

	public class RaiseWall : StaticProp
	{
		public RaiseWall( string name ) : base( name ) {}
		public RaiseWall( string name, N3DModel model, Vector3 position ) : base( name, model, position ) {}

		public override void Initialize()
		{
			// Create RaiseWall bounding box
			int[] indices;
			Vector3[] vertices;
			// Both faces are taken so the mesh includes every triangle of the door node.
			Model.GetNodeVerticesAndIndices( "dropwall_door", out vertices, out indices, N3DModelFace.Both );
			
			Microsoft.Xna.Framework.Vector3[] v3 = new Microsoft.Xna.Framework.Vector3[ vertices.Length ];
			for ( int i = 0; i < vertices.Length; ++i )
			{
				v3[ i ] = new Microsoft.Xna.Framework.Vector3 { X = vertices[ i ].X, Y = vertices[ i ].Y, Z = vertices[ i ].Z };
			};
			
			// The mesh is built at the origin; OnUpdateTransform later places it at the world
			// position.
			Mesh = new StaticMesh( v3, indices, new AffineTransform( new Microsoft.Xna.Framework.Vector3( 0, 0, 0 ) ) );
			m_translation = Mesh.WorldTransform.Translation;
			m_orientation = Microsoft.Xna.Framework.Quaternion.Identity;
			Mesh.ImproveBoundaryBehavior = true;
			Mesh.Sidedness = TriangleSidedness.Counterclockwise;
			Mesh.Tag = this;
			
			// Create the trigger zone
			BoundingBox box = Model.GetNodeBoundingBox( "dropwall_door" );
			float w = box.Max.X - box.Min.X;
			float h = box.Max.Y - box.Min.Y;
			float d = box.Max.Z - box.Min.Z;

			// Trigger
			Box = new BEPUphysics.Entities.Prefabs.Box( Microsoft.Xna.Framework.Vector3.Zero, w, h, d );
			// NoSolver lets the trigger detect contacts and raise events without pushing pucks.
			Box.CollisionInformation.CollisionRules.Personal = CollisionRule.NoSolver;
			Box.CollisionInformation.Events.CollisionEnded += new CollisionEndedEventHandler<EntityCollidable>(Events_CollisionEnded);
			Box.CollisionInformation.Events.DetectingInitialCollision += new DetectingInitialCollisionEventHandler<EntityCollidable>( Events_DetectingInitialCollision );
			
			

			// Starts lowered at -5 with no easing, and adds the trigger only if the wall already
			// has a space.
			Lower();


		    KineticFriction = 0.0f;
		    StaticFriction = 0.0f;
		}

		void Events_DetectingInitialCollision( EntityCollidable sender, Collidable other, CollidablePairHandler pair )
		{
		
		}
		public override void AddToSpace( Space space )
		{
			base.AddToSpace( space );
			// The Contains check keeps the trigger from being added twice, since Lower can also
			// add it.
			if ( space != null && !space.Entities.Contains( Box ) )
			{
				space.Add( Box );
			}
		}

		public override void RemoveFromSpace()
		{
			base.RemoveFromSpace();
			if ( _space != null && _space.Entities.Contains( Box ) )
			{
				_space.Remove( Box );
			}
		}

		// Raise the wall once a puck has passed the lowered wall
		void Events_CollisionEnded( EntityCollidable sender, Collidable other, CollidablePairHandler pair )
		{
			if ( IsDown() )
			{
				Prop otherProp = ( Prop )other.Tag;
				if ( otherProp is Puck )
				{
					// Delay the raising so the puck actually clears the wall
					m_raiseDelay = 0.1f;
				}
			}
		}

		protected override void OnUpdateTransform()
		{
		    // The trigger stays at the world position while only the mesh is offset by m_wallY, so
		    // the wall can move without moving the trigger.
		    m_translation = new Microsoft.Xna.Framework.Vector3 { X = m_worldTranslation.X, Y = m_worldTranslation.Y + m_wallY, Z = m_worldTranslation.Z };
		    m_transform = new AffineTransform( m_orientation, m_worldTranslation );
		    Box.WorldTransform = m_transform.Matrix;
		    Mesh.WorldTransform = new AffineTransform( m_orientation, m_translation );
		}
		
		public override void Update( GameTime gameTime )
		{
			// Elapsed time is divided by 1000 to get seconds for the raise delay.
			float dt = gameTime.ElapsedGameTime() / 1000.0f;
			
			// Delay update
			if ( m_raiseDelay > 0.0f )
			{
				m_raiseDelay -= dt;
				if ( m_raiseDelay <= 0.0f )
				{
					Raise();
				}
			}
			
			// Wall lerp
			if ( m_wallY != m_wallToY )
			{
				float diff = m_wallToY - m_wallY;
				// Each update closes 86% of the remaining gap. Rising from -5 to 0 gives -0.7,
				// then -0.098, then -0.0137, and on the fourth update the gap of 0.0137 is at most
				// 0.08, so the height snaps to 0.
				m_wallY += diff * 0.860f;
				
				// Snap at the end
				if ( Noodles.Math.Abs( diff ) <= 0.08f )
				{
					m_wallY = m_wallToY;
				}
				
                OnUpdateTransform();
            }
            
            // Animate
			Model.SetNodeMatrix( "dropwall_door", Matrix.CreateTranslate( 0.0f, m_wallY, 0.0f ) );
			TransformMatrix.SetXnaMatrix( m_transform.Matrix );
		}
		
		public override void Reset()
		{
			// Always reset immediately
			m_wallY = m_wallToY;
			m_raiseDelay = 0.0f;
			
			base.Reset();
		}

        public void Lower()
        {
			m_wallY = -5.0f;
			m_wallToY = -5.0f;
			if ( _space != null && !_space.Entities.Contains( Box ) )
			{
				_space.Add( Box );
			}
        }

        public void Raise()
        {
			m_wallToY = 0.0f;
			if ( Box.Space != null )
			{
				Box.Space.Remove( Box );
			}
        }
        
        public bool IsDown()
        {
        	// An exact compare works because Lower assigns -5 directly; while easing toward 0 the
        	// wall already counts as not down.
        	return m_wallY == -5.0f;
        }
        
        public override Vector3 Position
        {
        	// Reports the base world position, without the wall's height offset.
        	get { return new Vector3() { X = m_worldTranslation.X, Y = m_worldTranslation.Y, Z = m_worldTranslation.Z }; }
        	set
        	{
        		m_worldTranslation = new Microsoft.Xna.Framework.Vector3 { X = value.X, Y = value.Y, Z = value.Z };
			    m_translation = new Microsoft.Xna.Framework.Vector3 { X = m_worldTranslation.X, Y = m_worldTranslation.Y + m_wallY, Z = m_worldTranslation.Z };
        		OnUpdateTransform();
        	}
        }
        
        public override ReplayPropState GetState()
        {
        	ReplayPropState state = base.GetState();
        	// The current height is stored, so heights in the middle of the animation replay as
        	// they were.
        	state.Value = m_wallY;
        	return state;
        }
        
        public override void ApplyState( ReplayPropState state )
        {
        	base.ApplyState( state );
        	// m_wallToY is left unchanged, so Update eases from the applied height toward the
        	// existing target unless the two match.
        	m_wallY = state.Value;
        }
		
		public override int GetSaveStateValue()
		{
			// Save value 1 means lowered and 0 means raised or rising.
			return ( !IsDown() ? 0 : 1 );
		}
		
		public override void ApplySaveStateValue( int value )
		{
			if ( value != 0 )
			{
				Lower();
			}
			else
			{
				Raise();
			}
			
			// After Lower or Raise sets the target, the height jumps straight to it so a restored
			// wall does not animate.
			m_wallY = m_wallToY;
			OnUpdateTransform();
		}

		// Remembered positions
		private Microsoft.Xna.Framework.Vector3 m_worldTranslation;
		
		// RaiseWall
		private float m_raiseDelay;
		/// <summary>
		/// m_wallY is the current height offset and m_wallToY the target; -5 means lowered and 0
		/// means raised.
		/// </summary>
		private float m_wallY, m_wallToY;

		private AffineTransform m_transform;

		// Physics
		private Entity Box;
	}
}
