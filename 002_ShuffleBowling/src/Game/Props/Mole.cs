/*
 * Turns a model into a cylinder-shaped physics prop that bobs up and down on a cosine wave around
 * a fixed base point. The model's bounding box sets the cylinder's size. SpaceUpdated recomputes a
 * vertical offset from the elapsed time and the prop's rotation. OnUpdateTransform sends the
 * offset base position to a mover that drives the body, while Update moves the "mole_door" model
 * node by the same offset. The mover joins and leaves the physics space together with the body.
 */
using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Paths.PathFollowing;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using Noodles;
using Noodles.IO;
using Noodles.Game;
using Noodles.N3D;
using Vector3 = Microsoft.Xna.Framework.Vector3;


namespace ShuffleBowling.Game.Props
{
	public class Mole : DynamicProp
	{
		/// <summary>
		/// Phase of the bobbing cosine, in radians; this is the value saved and restored through
		/// replay state.
		/// </summary>
		private float m_angle;
		/// <summary>
		/// Vertical displacement of the body from the base point, recomputed each SpaceUpdated.
		/// </summary>
		private float m_offset;
		private Vector3 m_worldTranslation;
		private EntityMover m_mover;
		private Space m_space;
		
		/// <summary>
		/// Exposes the base point, not the bobbing body position; setting it re-targets the mover
		/// right away.
		/// </summary>
		public override Noodles.Vector3 Position
		{
			get
			{
				return new Noodles.Vector3()
				{
					X = m_worldTranslation.X,
					Y = m_worldTranslation.Y,
					Z = m_worldTranslation.Z
				};
			}
			set
			{
				m_worldTranslation = new Vector3()
				{
					X = value.X,
					Y = value.Y,
					Z = value.Z
				};
				OnUpdateTransform();
			}
		}
		
		public Mole(string name) : base(name)
		{
			Initialize();
		}
		
		public Mole(string name, N3DModel model, Noodles.Vector3 position) : base(name, model, position)
		{
			Initialize();
		}
		
		private void Initialize()
		{
			// The cylinder's height is the model's Y extent and its radius is half its X extent,
			// with no gravity so only the mover moves it.
			var bounds = Model.GetBoundingBox();
			var width = bounds.Max.X - bounds.Min.X;
			Height = bounds.Max.Y - bounds.Min.Y;
			var radius = width / 2f;
			
			Body = new Cylinder(Vector3.Zero, Height, radius) { IsAffectedByGravity = false };
			Body.CollisionInformation.Events.DetectingInitialCollision += new BEPUphysics.Collidables.Events.DetectingInitialCollisionEventHandler<EntityCollidable>(Events_DetectingInitialCollision);
			m_mover = new EntityMover(Body);
		}

        private void Events_DetectingInitialCollision(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, CollidablePairHandler pair)
        {
        }

        public override void AddToSpace(Space space)
        {
            base.AddToSpace(space);
			
			// m_space makes adding idempotent, so a repeated AddToSpace never registers the mover
			// twice.
			if (m_space == null)
			{
				space.Add(m_mover);
				m_space = space;
			}
        }
		
		/// <summary>
		/// The mover is taken out before the body it drives, which is the reverse of the order
		/// AddToSpace uses.
		/// </summary>
		public override void RemoveFromSpace()
		{
			if (m_space != null)
			{
			    m_space.Remove(m_mover);
				m_space = null;
			}
			
			base.RemoveFromSpace();
		}
		
		public override bool IsActive()
		{
			return false;
		}
		
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			// At the top of the wave m_offset equals Height/2, so the door node sits at zero
			// translation there and sinks with the body elsewhere.
			Model.SetNodeMatrix("mole_door", Matrix.CreateTranslate(0, m_offset - (Height / 2f), 0));
			
			TransformMatrix.SetXnaMatrix(GetWorldTransform().GetXnaMatrix());
		}
		
	    public override void SpaceUpdated()
	    {
			// Rotation is in degrees, so (Rotation/90)·(π/2) is the same angle in radians; rotated
			// moles start at a different phase.
			var initRotation = (Rotation / 90) * (Math.PI / 2f);
			m_angle = initRotation + 4f * Parent.ElapsedTime;
			
	        // Worked example for Height 2: cos = 1 gives 1 − 2·4 = −7 and cos = −1 gives 1, so the
	        // body swings between 7.5·… below and half a height above the base. At 4 rad/s one
	        // cycle takes about 1.57 s.
	        m_offset = (Height / 2f) + ((Math.Cos(m_angle) + 1) * (Height + 2) * -1f);
	        OnUpdateTransform();
	    }
		
		private void OnUpdateTransform()
		{
		    var pos = new Vector3()
		    {
		        X = m_worldTranslation.X,
		        Y = m_worldTranslation.Y + m_offset,
		        Z = m_worldTranslation.Z
		    };
		    m_mover.TargetPosition = pos;
		    // Outside a space the mover never runs, so the body is placed directly.
		    if (!IsInSpace())
		    {
		        Body.Position = pos;
		    }
		}
		
		public override Matrix GetWorldTransform()
		{
		    // The render transform uses the base point and a Y-axis rotation only; the bob reaches
		    // the model through the door node.
		    var trans = new Noodles.Vector3(m_worldTranslation.X, m_worldTranslation.Y, m_worldTranslation.Z);
		    var rot = new Noodles.Vector3(0, Math.ToRadians(Rotation), 0);
		    return Matrix.CreateMatrix(rot, TransformScale, trans);
		}
		
		public override void Reset()
		{
		    m_angle = 0;
		    base.Reset();
		}

        public override ReplayPropState GetState()
		{
			var state = base.GetState();
			state.Value = m_angle;
			return state;
		}

        public override void ApplyState(ReplayPropState state)
        {
 			base.ApplyState(state);
			m_angle = state.Value;
        }
	}
}
