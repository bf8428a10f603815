/*
 * A static, spinning coin prop that the puck collects on first contact. A physics collision
 * handler marks the coin collected, hides it, takes its mesh out of the space and raises
 * CoinCollected. IsCollected drives the rest: Reset shows or hides the coin from it, replay and
 * save state encode it as 1 or 0, and loading a save disables collected coins.
 */
namespace ShuffleBowling.Game.Props {
	using Noodles;
	using Noodles.Game;
	using Noodles.N3D;

	using BEPUphysics;
	using BEPUphysics.Collidables;
	using BEPUphysics.Collidables.Events;
	using BEPUphysics.Entities;
	using BEPUphysics.MathExtensions;
	using BEPUphysics.NarrowPhaseSystems.Pairs;

	using Microsoft.Xna.Framework;

	public class Coin : StaticProp {
		public delegate void CoinCollectedEvent ( Coin coin );
		public event CoinCollectedEvent CoinCollected;

		public bool IsCollected = false;
		private float m_radians;

		public Coin ( string name ) : base( name ) { }
		public Coin ( string name, N3DModel model, Noodles.Vector3 position )
			: base( name, model, position ) { }

		public override void Initialize () {
			base.Initialize();

			// This override also runs from the StaticProp constructor, which calls Initialize, so
			// the handler is attached as soon as the mesh is built. Dispose removes the same
			// handler.
			Mesh.Events.DetectingInitialCollision += new DetectingInitialCollisionEventHandler<StaticMesh>( Events_DetectingInitialCollision );
		}

		public override void Dispose () {
			base.Dispose();

			Mesh.Events.DetectingInitialCollision -= new DetectingInitialCollisionEventHandler<StaticMesh>( Events_DetectingInitialCollision );
		}

		public override void Update ( Noodles.Game.GameTime gameTime ) {
			base.Update( gameTime );

			// PI times the parent's elapsed time is half a turn per unit of ElapsedTime. The
			// rotation is multiplied before the world transform, so the coin spins about its own
			// vertical axis.
			m_radians = Noodles.Math.PI * Parent.ElapsedTime;
			TransformMatrix.SetXnaMatrix( Microsoft.Xna.Framework.Matrix.CreateRotationY( m_radians ) * Mesh.WorldTransform.Matrix );
		}

		public override void Reset () {
			base.Reset();

			if ( IsCollected ) {
				Enabled = false;
				Hide();
			} else {
				Enabled = true;
				Show();
			}
		}

		public override ReplayPropState GetState () {
			var state = base.GetState();
			state.Value = (IsCollected) ? 1 : 0;
			return state;
		}

		public override void ApplyState ( ReplayPropState state ) {
			base.ApplyState( state );

			// Replays only toggle visibility and leave IsCollected as it is. The Hidden checks
			// avoid repeated Hide and Show calls.
			if ( state.Value != 0 && !Hidden ) {
				Hide();
			} else if ( state.Value == 0 && Hidden ) {
				Show();
			}
		}

		public override int GetSaveStateValue () {
			return ( !IsCollected ) ? 0 : 1;
		}

		public override void ApplySaveStateValue ( int value ) {
			IsCollected = (value == 0) ? false : true;
			Enabled = !IsCollected;
		}




		private void Events_DetectingInitialCollision ( StaticMesh sender, Collidable other, CollidablePairHandler pair ) {
			if ( IsCollected ) return;
			// Any non-null tag must be a Prop, since it is cast directly. StaticProp.AddToSpace
			// sets Mesh.Tag to the owning prop.
			if ( other.Tag == null ) return;

			Prop prop = (Prop)other.Tag;
			switch ( prop.Name ) {
			case "puck":
				OnCollected();
				break;
			}
		}

		private void OnCollected () {
			IsCollected = true;
			Enabled = false;

			Hide();
			// Removing the mesh from the space stops further collisions with it until it is added
			// back.
			RemoveFromSpace();

			if ( CoinCollected != null ) CoinCollected( this );
		}
	}
}
