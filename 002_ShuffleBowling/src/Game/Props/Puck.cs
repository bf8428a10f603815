/*
 * Wraps a shuffleboard puck in a continuously updated physics cylinder sized from its model's
 * bounding box. One inverse-inertia axis is zeroed, so the puck cannot spin about that axis until
 * it passes a boundary line or touches a prop that counts. Contact handling flattens contacts with
 * walls, other pucks and obstacles at similar height into horizontal pushes. Every contact
 * refreshes a short timer that drives IsAirborn. Initial impacts report the average normal force
 * to the parent game.
 */
using System;
using System.Linq;
using BEPUphysics;
using Noodles.N3D;
using Noodles;
using Noodles.Game;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;

namespace ShuffleBowling.Game.Props
{
	public class Puck : DynamicProp
    {
		/// <summary>
		/// Captured from the body at construction; Reset restores it, and the game reapplies it
		/// outside its damping zones.
		/// </summary>
		public float DefaultDamping;
		public bool WasScored;
		/// <summary>
		/// True once no contact with a tagged collidable has been created for 0.1 s.
		/// </summary>
		public bool IsAirborn;
		private Matrix3X3 lockedInertialTensorInverse; // stabilized for straight line hits
		private Matrix3X3 freeInertialTensorInverse; // freed for spinning
		private bool hasCollided;
		/// <summary>
		/// Seconds remaining before the puck counts as airborne; every tagged contact refills it to
		/// 0.1.
		/// </summary>
		private float collisionTimer;
		
		public Puck(string name, float margin)
			: base(name)
        {
			Initialize(margin);
        }
		public Puck(string name, N3DModel model, Vector3 position, float margin)
			: base(name, model, position)
        {
			Initialize(margin);
			this.Position = position;
        }
		private void Initialize(float margin)
		{
			// The new cylinder puck
			BoundingBox bbox = this.Model.GetBoundingBox();
			// Height and radius pad the model's extents. A model 0.2 tall and 1.0 wide with margin
			// 0.01 gives a height of 0.225 and a radius of 0.51.
			this.Height = bbox.Max.Y - bbox.Min.Y + 0.015f + margin;
			float width = bbox.Max.X - bbox.Min.X;
			float radius = width / 2f + margin;

			float mass = BowlingShell.GetParameterAsFloat("physics_puck_mass");
			this.Body = new Cylinder(Microsoft.Xna.Framework.Vector3.Zero, Height, radius, mass);
			this.Body.CollisionInformation.Events.CreatingContact += Events_CreatingContact;
			this.Body.CollisionInformation.Events.InitialCollisionDetected += HandleImpact;
			this.Body.CollisionInformation.Events.DetectingInitialCollision += DetectingInitialCollision;
			this.DefaultDamping = this.Body.LinearDamping;
			this.Body.AngularDamping = 0.4f;
			
			this.Body.PositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;

			// Shrinking entries of the inverse tensor raises resistance on those axes; the locked
			// copy sets M33 to zero, making that axis's rotation unchangeable.
			this.freeInertialTensorInverse = this.Body.LocalInertiaTensorInverse;
			this.freeInertialTensorInverse.M11 *= 0.5f; // reduce the X torque to prevent excessive rotation around that axis
			this.freeInertialTensorInverse.M22 *= 0.1f;
			this.freeInertialTensorInverse.M33 *= 0.3f;
			this.lockedInertialTensorInverse = this.freeInertialTensorInverse;
			this.lockedInertialTensorInverse.M33 = 0f; // lock out Z torque

			this.Body.LocalInertiaTensorInverse = this.lockedInertialTensorInverse;

			// give the puck some height on the table so contacts with the table
			// (e.g. the depressions from mole animations) don't mess with the puck
			float liftHeight = this.Height * 0.2f;
			// The collision shape sits 20% of the height higher, and Translate offsets the model
			// by minus half the height plus the lift so the visual matches. A height of 0.225
			// gives a lift of 0.045 and an offset of -0.0675.
			this.Body.CollisionInformation.LocalPosition = new Microsoft.Xna.Framework.Vector3(0f, liftHeight, 0f);
			this.Translate = Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(0f, (-Height / 2f) + liftHeight, 0f));
		}
		/// <summary>
		/// Uses the interpolated position: leaving the range of X from -2.539 to 2.539, or Z below
		/// -31.46, sets hasCollided. From then on, each call applies the free tensor until Reset.
		/// </summary>
		public void OnBeforeUpdated()
		{
			// rotate around the Z axis when the puck makes it past the foul lines, because
			// this feels right
			if (!this.hasCollided)

			{
				if (this.Body.BufferedStates.InterpolatedStates.Position.X < -2.539f) // left foul line
				{
					this.hasCollided = true;
				}
				else if (this.Body.BufferedStates.InterpolatedStates.Position.X > 2.539f) // right foul line
				{
					this.hasCollided = true;
				}
				else if (this.Body.BufferedStates.InterpolatedStates.Position.Z < -31.46f) // front foul line
				{
					this.hasCollided = true;
				}
			}

			if (this.hasCollided) // switch to free inertial tensor so Z torque works
			{	
				this.Body.LocalInertiaTensorInverse = this.freeInertialTensorInverse;
			}
			
			this.SpaceUpdated();
		}
		/// <summary>
		/// Unsubscribing the three handlers lets the body stop calling into this puck.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			
			Body.CollisionInformation.Events.CreatingContact -= Events_CreatingContact;
			Body.CollisionInformation.Events.InitialCollisionDetected -= HandleImpact;
			Body.CollisionInformation.Events.DetectingInitialCollision -= DetectingInitialCollision;
		}

		/// <summary>
		/// Restores damping, clears hasCollided and re-locks spin, so each new shot starts
		/// stabilized.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			this.Body.LinearDamping = this.DefaultDamping;
			this.hasCollided = false;
			this.Body.LocalInertiaTensorInverse = this.lockedInertialTensorInverse;
		}

		/// <summary>
		/// Every Tag met here is cast to Prop, so a non-Prop tag would throw. For qualifying props,
		/// the contact is moved to the puck's height and given the first contact's normal with Y
		/// removed, producing a horizontal push.
		/// </summary>
		private void Events_CreatingContact(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
		{
            {
				if (other.Tag != null)
				{
					this.collisionTimer = 0.1f;

					Prop prop = (Prop)other.Tag;
					bool fixPosition = false;
					switch (prop.Name)
					{
						case "puck":
							if (Noodles.Math.Abs(prop.Position.Y - this.Position.Y) < 0.1f)
							{
								fixPosition = true;
							}
							break;
						case "dropwall":
						case "raisewall":
							fixPosition = true;
							break;
						case "mole":
						case "pusher_SM":
						case "pusher_LG":
						case "bumper_45":
						case "bumper_SM":
						case "bumper_LG":
						case "bumper_XL":
						case "Stopper_SM":
						case "Stopper_LG":
							if (Noodles.Math.Abs(prop.Position.Y - this.Position.Y) < 0.2f)
							{
								fixPosition = true;
							}
							break;
					}

					if (fixPosition) // give props a thickness for faster normal solutions
					{
						Microsoft.Xna.Framework.Vector3 position = contact.Position;
						Microsoft.Xna.Framework.Vector3 normal = pair.Contacts[0].Contact.Normal;
						position.Y = this.Position.Y;
						normal.Y = 0f;
						contact.Position = position;
						contact.Normal = normal;
					}
				}
            }
		}
		/// <summary>
		/// Elapsed milliseconds are converted to seconds before draining the contact timer.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			float seconds = gameTime.ElapsedGameTime() / 1000f;
			this.collisionTimer -= seconds;

			IsAirborn = this.collisionTimer <= 0f;
		}
		/// <summary>
		/// Any tagged prop other than table_collision, coin, or a name starting with "zone" frees
		/// spin on the next OnBeforeUpdated.
		/// </summary>
		public void DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
		{
			Prop otherProp = (Prop)other.Tag;
			if (otherProp == null)
				return;
			
			if (otherProp.Name != "table_collision" && otherProp.Name != "coin" && !otherProp.Name.StartsWith("zone"))
			{
				if (!this.hasCollided)
				{
					this.hasCollided = true;
				}
			}
		}
		/// <summary>
		/// The sum of normal force over all contacts is divided by the contact count, then passed
		/// with the other prop to the parent game.
		/// </summary>
		public void HandleImpact(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
		{
			if (other.Tag == null)
				return;

			// get the average normal force between the puck and this prop
			float normalForce = 0f;
			int c = pair.Contacts.Count;
			for (int i = 0; i < c; i++)
			{
				normalForce += pair.Contacts[i].NormalForce;
			}
			normalForce /= c;

			Prop otherProp = (Prop)other.Tag;
			this.Parent.OnPuckCollided(this, otherProp, normalForce);
		}
		private void Events_CollisionEnding(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
		{
			
		}
	}
}
