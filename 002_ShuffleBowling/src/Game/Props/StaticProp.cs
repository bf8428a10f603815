/*
 * Base for props backed by an immovable BEPUphysics StaticMesh built from the model's triangles.
 * Position and Orientation are cached in XNA-typed fields. Every change to them, or to rotation
 * through ResetOrientation and RotateClockwise, rebuilds the mesh's world transform in
 * OnUpdateTransform, and Update then copies that transform into the render matrix each frame.
 * Friction and bounciness read and write the mesh material. AddToSpace and RemoveFromSpace keep
 * the mesh in at most one space, tracked by _space.
 */
namespace ShuffleBowling.Game.Props {
	using System;
	using System.Xml.Linq;
	using Noodles;
	using Noodles.N3D;
	using BEPUphysics;
	using BEPUphysics.Collidables;
	using BEPUphysics.EntityStateManagement;
	using BEPUphysics.MathExtensions;
	using Noodles.Collections;

	using XMath = Microsoft.Xna.Framework.MathHelper;
	using Microsoft.Xna.Framework;

	public class StaticProp : Prop {
		/// <summary>
		/// Initialize runs here, and because it is virtual, derived overrides run before their own
		/// constructor bodies. Mesh must exist before Position is set, because the setter writes
		/// Mesh.WorldTransform.
		/// </summary>
		public StaticProp ( string name ) : base( name ) { Initialize(); }
		public StaticProp ( string name, N3DModel model, Noodles.Vector3 position )
			: base( name, model ) { Initialize(); Position = position; }

		public override Noodles.Vector3 Position {
			get { return new Noodles.Vector3() { X = m_translation.X, Y = m_translation.Y, Z = m_translation.Z }; }
			set {
				m_translation = new Microsoft.Xna.Framework.Vector3() { X = value.X, Y = value.Y, Z = value.Z };
				OnUpdateTransform();
			}
		}

		public override Noodles.Quaternion Orientation {
			get { return new Noodles.Quaternion() { X = m_orientation.X, Y = m_orientation.Y, Z = m_orientation.Z, W = m_orientation.W }; }
			set {
				m_orientation = new Microsoft.Xna.Framework.Quaternion() { X = value.X, Y = value.Y, Z = value.Z, W = value.W };
				OnUpdateTransform();
			}
		}

		public override float KineticFriction {
			get { return Mesh.Material.KineticFriction; }
			set { Mesh.Material.KineticFriction = value; }
		}

		public override float StaticFriction {
			get { return Mesh.Material.StaticFriction; }
			set { Mesh.Material.StaticFriction = value; }
		}

		public override float Bounciness {
			get { return Mesh.Material.Bounciness; }
			set { Mesh.Material.Bounciness = value; }
		}


		protected Microsoft.Xna.Framework.Vector3 m_translation;
		protected Microsoft.Xna.Framework.Quaternion m_orientation;

		public StaticMesh Mesh;

		protected virtual void OnUpdateTransform () {
			Mesh.WorldTransform = new AffineTransform( m_orientation, m_translation );
		}

		public virtual void Initialize () {
			// create collision shape for physics
			int[] indexes;
			Noodles.Vector3[] verts;
			// Triangles are fetched with counterclockwise winding to match the Counterclockwise
			// sidedness set below.
			Model.GetModelVerticesAndIndices( out verts, out indexes, N3DModelFace.CCW );

			// BEPUphysics takes XNA vectors, so each vertex is copied field by field. Indices are
			// passed unchanged.
			Microsoft.Xna.Framework.Vector3[] mverts = new Microsoft.Xna.Framework.Vector3[verts.Length];
			for ( int i = 0; i < verts.Length; ++i ) {
				mverts[ i ] = new Microsoft.Xna.Framework.Vector3() {
					X = verts[i].X, Y = verts[i].Y, Z = verts[i].Z
				};
			}

			// The mesh starts at the origin with no rotation. The cached translation and identity
			// orientation are seeded to match, so each setter changes only the part it sets.
			Mesh = new StaticMesh( mverts, indexes, new AffineTransform( new Microsoft.Xna.Framework.Vector3(0f,0f,0f) ) );
			m_translation = Mesh.WorldTransform.Translation;
			m_orientation = Microsoft.Xna.Framework.Quaternion.Identity;

			Mesh.ImproveBoundaryBehavior = true;
			Mesh.Sidedness = BEPUphysics.CollisionShapes.ConvexShapes.TriangleSidedness.Counterclockwise;
		}

		public override void ResetOrientation () {
			base.ResetOrientation();
			// Rotation is in degrees and becomes a quaternion about the up axis, so only yaw is
			// kept; e.g. Rotation 90 is a quarter turn about Y.
			m_orientation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle( Microsoft.Xna.Framework.Vector3.Up, Noodles.Math.ToRadians( Rotation ) );
			OnUpdateTransform();
		}

		public override void RotateClockwise () {
			base.RotateClockwise();
			m_orientation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle( Microsoft.Xna.Framework.Vector3.Up, Noodles.Math.ToRadians( Rotation ) );
			OnUpdateTransform();
		}

		public override void AddToSpace ( Space space ) {
			// The tag is set even on repeated calls, so collision handlers can map the mesh back
			// to this prop. The mesh itself is added only if no space is held yet.
			Mesh.Tag = this;

			if ( _space == null ) {
				_space = space;
				space.Add( Mesh );

				// The prop is made fully opaque each time it joins a space.
				SetAlpha( 1f );
				base.AddToSpace( space );
			}
		}

		public override void RemoveFromSpace () {
			if ( _space != null ) {
				_space.Remove( Mesh );
				_space = null;
				base.RemoveFromSpace();
			}
		}

		public override void Update ( Noodles.Game.GameTime gameTime ) {
			base.Update( gameTime );
			// Derived overrides such as Coin's call this first and then overwrite the render
			// matrix with their own.
			TransformMatrix.SetXnaMatrix( Mesh.WorldTransform.Matrix );
		}
	}
}
