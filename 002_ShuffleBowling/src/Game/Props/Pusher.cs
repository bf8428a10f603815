/*
 * Drives a box-shaped body back and forth along a line set by Rotation, using an EntityMover so
 * the motion is applied as motor force rather than by teleporting. Position holds the pusher's
 * anchor, not the body's location. Each SpaceUpdated call derives an offset from
 * Parent.ElapsedTime, and OnUpdateTransform turns anchor plus offset into the mover's target. The
 * mover joins and leaves the physics space alongside the body through AddToSpace and
 * RemoveFromSpace, and the pusher never reports itself as active.
 */
using Noodles;
using Noodles.N3D;
using Noodles.Game;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Paths.PathFollowing;

namespace ShuffleBowling.Game.Props
{
    public class Pusher : DynamicProp
    {
        private float m_angle;
        private float m_offsetX;
        /// <summary>
        /// Anchor point of the motion; the offset is added along the Rotation direction.
        /// </summary>
        private Microsoft.Xna.Framework.Vector3 m_worldTranslation;
        private EntityMover m_mover;
        /// <summary>
        /// Tracks the mover's space separately from _space, which DynamicProp sets for the body.
        /// </summary>
        private Space m_space;

        public override Noodles.Vector3 Position 
        {
            get
            {
                return new Noodles.Vector3(m_worldTranslation.X, m_worldTranslation.Y, m_worldTranslation.Z);
            }
            set 
            {
                // Setting the anchor immediately recomputes the mover target.
                m_worldTranslation = new Microsoft.Xna.Framework.Vector3(value.X, value.Y, value.Z);
                OnUpdateTransform();
            }
        }

        public Pusher(string name)
            : base(name)
        {
            Initialize();
        }

        public Pusher(string name, N3DModel model, Vector3 position)
            : base(name, model, position)
        {
            Initialize();
        }

        private void Initialize()
        {
            BoundingBox bb = Model.GetBoundingBox();
            float width = bb.Max.X - bb.Min.X;
            float height = bb.Max.Y - bb.Min.Y;
            float length = bb.Max.Z - bb.Min.Z;

            // Box sized to the model's bounding box and unaffected by gravity.
            Body = new BEPUphysics.Entities.Prefabs.Box(Microsoft.Xna.Framework.Vector3.Zero, width, height, length);
            Body.IsAffectedByGravity = false;
            Body.CollisionInformation.Events.DetectingInitialCollision += Events_DetectingInitialCollision;

            m_mover = new EntityMover(Body);
            // Caps the force the mover may use to reach its target at 1.0.
            m_mover.LinearMotor.Settings.MaximumForce = 1.0f;
        }

        private void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
        }

        public override bool IsActive()
        {
            // Never keeps a throw's simulation running.
            return false;
        }

        public override void AddToSpace(Space space)
        {
            // The body is added first through DynamicProp, then the mover, at most once.
            base.AddToSpace(space);
            if (m_space == null)
            {
                space.Add(m_mover);
                m_space = space;
            }
        }

        public override void RemoveFromSpace()
        {
            if (m_space != null)
            {
                m_space.Remove(m_mover);
                m_space = null;
            }

            base.RemoveFromSpace();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void SpaceUpdated()
        {
            // Starting the angle at pi makes the offset begin at 0; at a rate of 1.8 per second it
            // reaches its maximum of 4 after about 1.75 s and repeats every 3.49 s.
            m_angle = (float)System.Math.PI + 1.8f * Parent.ElapsedTime;
            // (cos + 1) * 2 keeps the offset between 0 and 4.
            m_offsetX = (Math.Cos(m_angle) + 1) * 2;

            OnUpdateTransform();
        }

        private void OnUpdateTransform()
        {
            // Rotation 0 moves along +X; Rotation 90 moves along +Z.
            float r = Math.ToRadians(Rotation);
            Microsoft.Xna.Framework.Vector3 p = new Microsoft.Xna.Framework.Vector3()
            {
                X = m_worldTranslation.X + m_offsetX * Math.Cos(r),
                Y = m_worldTranslation.Y,
                Z = m_worldTranslation.Z + m_offsetX * Math.Sin(r)
            };
            
            m_mover.TargetPosition = p;
            // Outside a space the mover is not stepped, so the body is placed on the target
            // directly.
            if (!IsInSpace())
                Body.Position = p;
        }

        public override Matrix GetWorldTransform()
        {
            // Built from the anchor and Rotation, so it excludes the moving offset.
            Vector3 translation = new Vector3(m_worldTranslation.X, m_worldTranslation.Y, m_worldTranslation.Z);
            Vector3 eulerRot = new Vector3(0, Math.ToRadians(Rotation), 0);
            return Matrix.CreateMatrix(eulerRot, TransformScale, translation);
        }

        public override void Reset()
        {
            // Resets the stored angle only; the offset keeps its last value until the next
            // SpaceUpdated.
            m_angle = 0;
            base.Reset();
        }

        public override ReplayPropState GetState()
        {
            ReplayPropState state = base.GetState();
            // The angle travels with each replay frame in Value.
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
