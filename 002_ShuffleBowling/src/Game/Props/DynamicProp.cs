/*
 * Couples a Prop to a BEPUphysics entity held in Body. It converts between the engine's vector and
 * quaternion types and the XNA types BEPU uses for position, orientation, velocity and material
 * settings. Constructors that take only a name leave ModelType at its default Mesh, so Initialize
 * creates nothing and a subclass must assign Body; only the Box constructor builds its own
 * gravity-free box. AddToSpace and RemoveFromSpace put Body into a physics space at most once,
 * tracked through _space. Update copies the interpolated physics transform, offset by Translate,
 * into the render transform each frame.
 */
using Noodles;
using Noodles.N3D;
using Noodles.Game;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;

namespace ShuffleBowling.Game.Props
{
    public class DynamicProp : Prop
    {
        /// <summary>
        /// Null until Initialize (Box type) or a subclass assigns it; every physics-backed property
        /// below dereferences it.
        /// </summary>
        public Entity Body;
        /// <summary>
        /// Local offset applied before the body's world transform in Update; identity leaves the
        /// model exactly on the body.
        /// </summary>
        public Microsoft.Xna.Framework.Matrix Translate = Microsoft.Xna.Framework.Matrix.Identity;

        public override Vector3 Position
        {
            get
            {
                // Reads the interpolated state so the rendered position moves smoothly between
                // physics steps, while the setter writes the body directly.
                Microsoft.Xna.Framework.Vector3 p = Body.BufferedStates.InterpolatedStates.Position;
                return new Vector3(p.X, p.Y, p.Z);
            }
            set
            {
                Body.Position = new Microsoft.Xna.Framework.Vector3(value.X, value.Y, value.Z);
            }
        }

        public override Quaternion Orientation
        {
            get
            {
                return new Quaternion(Body.Orientation.X, Body.Orientation.Y, Body.Orientation.Z, Body.Orientation.W);
            }
            set
            {
                Body.Orientation = new Microsoft.Xna.Framework.Quaternion(value.X, value.Y, value.Z, value.W);
            }
        }

        public override Quaternion StartingOrientation { get; set; }

        public override Vector3 Velocity
        {
            get
            {
                return new Vector3(Body.LinearVelocity.X, Body.LinearVelocity.Y, Body.LinearVelocity.Z);
            }
            set
            {
                Body.LinearVelocity = new Microsoft.Xna.Framework.Vector3(value.X, value.Y, value.Z);
            }
        }

        public override float KineticFriction
        {
            get
            {
                return Body.Material.KineticFriction;
            }
            set
            {
                Body.Material.KineticFriction = value;
            }
        }

        public override float StaticFriction
        {
            get
            {
                return Body.Material.StaticFriction;
            }
            set
            {
                Body.Material.StaticFriction = value;
            }
        }

        public override float Bounciness
        {
            get
            {
                return Body.Material.Bounciness;
            }
            set
            {
                Body.Material.Bounciness = value;
            }
        }

        public DynamicProp()
        {
        }
        
        /// <summary>
        /// Starts at the origin with identity orientation; ModelType stays Mesh, so Initialize
        /// creates no body here.
        /// </summary>
        public DynamicProp(string name)
            : this(name, Vector3.Zero)
        {
            Initialize();
        }

        /// <summary>
        /// The only constructor that sets ModelType; with Box it yields a box body of the given
        /// dimensions.
        /// </summary>
        public DynamicProp(string name, ModelTypeEnum type, float width, float height, float length)
            : base(name)
        {
            ModelType = type;
            Width = width;
            Height = height;
            Length = length;
            Initialize();
        }

        public DynamicProp(string name, Vector3 position)
            : base(name)
        {
            StartingPosition = position;
            StartingOrientation = Quaternion.CreateIdentity();

            Initialize();
        }

        public DynamicProp(string name, N3DModel model, Vector3 position)
            : base(name, model)
        {
            StartingPosition = position;
            StartingOrientation = Quaternion.CreateIdentity();

            Initialize();
        }

        private void Initialize()
        {
            switch (ModelType)
            {
                case ModelTypeEnum.Mesh:
                    break;
                case ModelTypeEnum.Box:
                    Body = new BEPUphysics.Entities.Prefabs.Box(new Microsoft.Xna.Framework.Vector3(0, 0, 0), Width, Height, Length);
                    Body.Material = new Material();
                    // Raises the collision shape by half its height so Body.Position marks the
                    // box's bottom face rather than its centre; for example, Height 2 puts the
                    // shape's centre 1 unit above the body position.
                    Body.CollisionInformation.LocalPosition = new Microsoft.Xna.Framework.Vector3(0, Height / 2, 0);
                    Body.IsAffectedByGravity = false;
                    Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Makes the current pose the one Reset returns to.
        /// </summary>
        public virtual void Cache()
        {
            StartingPosition = Position;
            StartingOrientation = Orientation;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void ResetOrientation()
        {
            // Clears all motion before setting the yaw, so the prop is left at rest facing
            // Rotation degrees about the up axis.
            Body.AngularMomentum = Microsoft.Xna.Framework.Vector3.Zero;
            Body.AngularVelocity = Microsoft.Xna.Framework.Vector3.Zero;
            Body.LinearVelocity = Microsoft.Xna.Framework.Vector3.Zero;
            Body.LinearMomentum = Microsoft.Xna.Framework.Vector3.Zero;
            Microsoft.Xna.Framework.Quaternion q = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.Up, Math.ToRadians(Rotation));
            Matrix3X3 m;
            Matrix3X3.CreateFromQuaternion(ref q, out m);
            Body.Orientation = q;
            // Orientation and OrientationMatrix receive the same rotation, built from one
            // quaternion.
            Body.OrientationMatrix = m;
        }

        public override void RotateClockwise()
        {
            base.RotateClockwise();
            Body.Orientation = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(Microsoft.Xna.Framework.Vector3.Up,
                Math.ToRadians(Rotation));
            // Rotation has already advanced by 90 degrees (270 wraps to 0), and ResetOrientation
            // reapplies that yaw while also stopping all motion.
            ResetOrientation();
        }

        public override bool IsActive()
        {
            // Active only above height 6.5 while moving or spinning at 2 or more units per second;
            // Position is virtual, so subclasses that offset it change this test.
            return Position.Y > 6.5f &&
                (Velocity.Length() >= 2.0f ||
                Body.AngularVelocity.Length() >= 2.0f);
        }

        public override void AddToSpace(Space space)
        {
            // Tags are set on every call so collision handlers can map a contact back to this
            // prop; the body itself is added only when _space is null, so a repeated call does not
            // add it twice.
            Body.Tag = this;
            Body.CollisionInformation.Tag = this;
            if (_space == null)
            {
                _space = space;
                space.Add(Body);
            }

            base.AddToSpace(space);
        }

        public override void RemoveFromSpace()
        {
            if (_space != null)
            {
                _space.Remove(Body);
                _space = null;
            }

            base.RemoveFromSpace();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Translate comes first in XNA's row-vector order, so it offsets the model in the
            // body's local frame before the world transform is applied.
            TransformMatrix.SetXnaMatrix(Translate * Body.BufferedStates.InterpolatedStates.WorldTransform);
        }
    }
}
