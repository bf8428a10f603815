/*
 * Models a bowling pin as a compound physics body, a capsule plus a small cylinder at its base,
 * sized from the model's bounding box. Position reports a point m_centerOfGravity above the body's
 * position, and Translate shifts the rendered model by the matching amount. Collision handlers
 * report first contacts with tagged props to Parent.OnPinCollided and tilt near-vertical puck
 * contacts toward the puck's travel direction. IsUp drives both cleanup and the activity test used
 * to decide when a throw has settled.
 */
using System;
using Noodles;
using Noodles.N3D;
using Noodles.Game;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace ShuffleBowling.Game.Props
{
    public class Pin : DynamicProp
    {
        private static Matrix3X3 m_inertiaTensor;
        private float m_centerOfGravity;

        /// <summary>
        /// The setter subtracts what the getter adds, so setting Y = 7.0 places the body at 6.85
        /// and reading back gives 7.0 once the interpolated state catches up.
        /// </summary>
        public override Vector3 Position
        {
            get 
            {
                Microsoft.Xna.Framework.Vector3 p = Body.BufferedStates.InterpolatedStates.Position;
                return new Vector3(p.X, p.Y + m_centerOfGravity, p.Z);
            }
            set 
            {
                Body.Position = new Microsoft.Xna.Framework.Vector3(value.X, value.Y - m_centerOfGravity, value.Z);
            }
        }

        public Pin(string name)
            : base(name)
        {
            Initialize();
        }

        public Pin(string name, N3DModel model, Vector3 position)
            : base(name, model, position)
        {
            Initialize();
        }

        /// <summary>
        /// Runs after DynamicProp's own Initialize, which creates nothing for the default Mesh
        /// type, so Body is built only here.
        /// </summary>
        public void Initialize()
        {
            float mass = BowlingShell.GetParameterAsFloat("physics_pin_mass");

            BoundingBox bb = Model.GetBoundingBox();
            Height = bb.Max.Y - bb.Min.Y;
            // Half the Z extent of the bounding box is used as the radius.
            float radius = (bb.Max.Z - bb.Min.Z) / 2;

            // The capsule's segment length is Height minus both hemispheres, so its full extent
            // equals Height: Height 1.2 with radius 0.2 gives length 0.8. The cylinder, 0.1 tall,
            // is centred 0.05 above the capsule's bottom so its lower face sits flush with it, and
            // its weight of 0.25 against the capsule's 0.75 pulls the centre of mass toward the
            // base.
            System.Collections.Generic.List<CompoundShapeEntry> shape = new System.Collections.Generic.List<CompoundShapeEntry>() 
            {
                new CompoundShapeEntry(new CapsuleShape(Height - (radius * 2), radius), 
                    new Microsoft.Xna.Framework.Vector3(0), 0.75f),
                new CompoundShapeEntry(new CylinderShape(0.1f, radius / 2), 
                    new Microsoft.Xna.Framework.Vector3(0, -(Height / 2) + 0.05f, 0), 0.25f)
            };

            Body = new CompoundBody(shape, mass);
            Body.Tag = this;
            Body.CollisionInformation.Events.CreatingContact += Events_CreatingContact;
            Body.CollisionInformation.Events.InitialCollisionDetected += Events_InitialCollisionDetected;

            m_centerOfGravity = 0.15f;
            // Moves the model down by half the height less the 0.15 offset, matching the offset
            // that Position adds.
            Translate = Microsoft.Xna.Framework.Matrix.CreateTranslation(0, -(Height / 2) + m_centerOfGravity, 0);
        }

        void Events_InitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (other.Tag == null)
                return;

            // Averages normal force over the pair's contacts; two contacts with forces 4 and 6
            // give 5.
            float imp = 0;
            int count = pair.Contacts.Count;
            for (int i = 0; i < count; i++)
                imp += pair.Contacts[i].NormalForce;
            imp /= count;

            // AddToSpace sets tags to props, so any non-null tag is cast to Prop.
            Prop prop = (Prop)other.Tag;
            Parent.OnPinCollided(this, prop, imp);
        }

        private void Events_CreatingContact(EntityCollidable sender, 
            Collidable other,
            CollidablePairHandler pair, 
            Contact contact)
        {
            if (other.Tag == null || !(other.Tag is Puck))
                return;

            // A Normal.Y of 0.7 or more means the normal is within about 45 degrees of straight
            // up.
            if (contact.Normal.Y >= 0.7f)
            {
                Prop prop = (Prop)other.Tag;
                Microsoft.Xna.Framework.Vector3 n = contact.Normal;
                // Adding the puck's velocity and renormalizing tilts the normal toward its travel:
                // normal (0,1,0) with velocity (0,0,-10) becomes about (0,0.1,-0.995), so the pin
                // is pushed along the puck's path rather than upward.
                n.X += prop.Velocity.X;
                n.Y += prop.Velocity.Y;
                n.Z += prop.Velocity.Z;
                n.Normalize();
                contact.Normal = n;
            }
        }

        public override void Dispose()
        {
            // Handlers are detached before base.Dispose removes the body from the space.
            Body.CollisionInformation.Events.CreatingContact -= Events_CreatingContact;
            Body.CollisionInformation.Events.InitialCollisionDetected -= Events_InitialCollisionDetected;
            base.Dispose();
        }

        public bool IsUp()
        {
            // An Up.Y of 0.85 allows a tilt of roughly 32 degrees; the height check uses the
            // offset Position, so a pin lying below table height plus 0.15 counts as down.
            return Body.OrientationMatrix.Up.Y >= 0.85f &&
                Position.Y > Parent.TableSurfaceY + m_centerOfGravity;
        }

        public override bool Cleanup()
        {
            // A pin that is not standing needs cleaning up.
            return !IsUp();
        }

        public override bool IsActive()
        {
            // A fallen pin stays active while moving faster than 1; a standing one defers to
            // DynamicProp's thresholds of 2.
            if (!Enabled)
                return false;
            else if (Position.Y < 6.6f)
                return false;
            else if (!IsUp())
                return Velocity.Length() > 1.0f;
            else
                return base.IsActive();
        }

        public void BecomeDynamic()
        {
        }

        public void BecomeKinematic()
        {
        }
    }
}
