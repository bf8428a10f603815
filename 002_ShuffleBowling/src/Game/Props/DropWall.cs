/*
 * Models a physics wall that drops after a puck has touched it and then moved away, while it is
 * still fully up. The prop's own Position is kept in m_worldTranslation, and the collision mesh
 * sits at that position plus the vertical offset m_wallY. LowerWall sets the target to -5, and
 * Update eases m_wallY toward that target each frame. The same offset moves the visible
 * "dropwall_door" node, so the drawn door and the collision shape stay aligned. Replay state
 * records the exact offset, while save state records only whether the wall is up (1) or down (0).
 */
using System;
using Noodles;
using Noodles.N3D;
using Noodles.Game;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables;

namespace ShuffleBowling.Game.Props
{
    /// <summary>
    /// Wall that drops once a puck has passed it.
    /// </summary>
    public class DropWall : StaticProp
    {
        /// <summary>
        /// Current vertical offset of the door; 0 means fully up.
        /// </summary>
        private float m_wallY;
        /// <summary>
        /// Target offset: 0 for up, -5 for down.
        /// </summary>
        private float m_wallToY;

        private Microsoft.Xna.Framework.Vector3 m_worldTranslation;
        /// <summary>
        /// Transform without the wall offset, used to place the whole prop for rendering; the drop
        /// itself comes from the node matrix set in Update.
        /// </summary>
        private AffineTransform m_transform;

        public override Vector3 Position
        {
            get
            {
                return new Vector3 { X = m_worldTranslation.X, Y = m_worldTranslation.Y, Z = m_worldTranslation.Z };
            }
            set
            {
                m_worldTranslation = new Microsoft.Xna.Framework.Vector3 { X = value.X, Y = value.Y, Z = value.Z };
                m_translation = new Microsoft.Xna.Framework.Vector3 { X = m_worldTranslation.X, Y = m_worldTranslation.Y + m_wallY, Z = m_worldTranslation.Z };
                OnUpdateTransform();
            }
        }

        public DropWall(string name)
            : base(name)
        {
        }

        public DropWall(string name, N3DModel model, Vector3 position)
            : base(name, model, position)
        {
        }

        /// <summary>
        /// Builds the collision mesh from the "dropwall_door" node's outside faces, copying each
        /// vertex into the XNA Vector3 type that BEPUphysics expects, starting at an identity
        /// transform.
        /// </summary>
        public override void Initialize()
        {
            int[] indices;
            Vector3[] vertices;
            Model.GetNodeVerticesAndIndices("dropwall_door", out vertices, out indices, N3DModelFace.Outside);

            Microsoft.Xna.Framework.Vector3[] xnaVertices = new Microsoft.Xna.Framework.Vector3[vertices.Length];
            {
                for (int i = 0; i < vertices.Length; ++i)
                {
                    xnaVertices[i].X = vertices[i].X;
                    xnaVertices[i].Y = vertices[i].Y;
                    xnaVertices[i].Z = vertices[i].Z;
                }
            }

            Mesh = new StaticMesh(xnaVertices, indices, new AffineTransform(new Microsoft.Xna.Framework.Vector3(0, 0, 0)));
            m_translation = Mesh.WorldTransform.Translation;
            m_orientation = Microsoft.Xna.Framework.Quaternion.Identity;

            Mesh.ImproveBoundaryBehavior = true;
            // Counterclockwise sidedness makes BEPUphysics collide with only one winding of each
            // triangle. The Tag lets collision handlers map the mesh back to this prop.
            Mesh.Sidedness = BEPUphysics.CollisionShapes.ConvexShapes.TriangleSidedness.Counterclockwise;
            Mesh.Tag = this;
            Mesh.Events.CollisionEnding += Events_CollisionEnding;

            // Zero friction lets a puck slide along the wall without being slowed by it.
            KineticFriction = 0;
            StaticFriction = 0;
        }

        /// <summary>
        /// Recomputes the mesh translation from the world position plus m_wallY, so any change to
        /// m_wallY or Position needs this call to move the collision shape.
        /// </summary>
        protected override void OnUpdateTransform()
        {
            m_translation = new Microsoft.Xna.Framework.Vector3 { X = m_worldTranslation.X, Y = m_worldTranslation.Y + m_wallY, Z = m_worldTranslation.Z };
            m_transform = new AffineTransform(m_orientation, m_worldTranslation);
            Mesh.WorldTransform = new AffineTransform(m_orientation, m_translation);
        }

        void Events_CollisionEnding(StaticMesh sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            // Only a wall that is fully up reacts. A null Tag is not a Puck, so it does nothing; a
            // non-Prop Tag would make the cast throw.
            if (IsUp())
            {
                Prop prop = (Prop)other.Tag;
                if (prop is Puck)
                {
                    LowerWall();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            float elapsedSeconds = gameTime.ElapsedGameTime() / 1000.0f;
            // Each frame moves 80% of the remaining distance per second. From 0 toward -5 at 33
            // ms, the first step is -5 × 0.8 × 0.033 ≈ -0.132. The wall snaps to the target once
            // the distance measured before the step is 0.08 or less.
            if (m_wallY != m_wallToY)
            {
                float diff = m_wallToY - m_wallY;
                m_wallY += diff * 0.8f * elapsedSeconds;
                if (Noodles.Math.Abs(diff) <= 0.08f)
                {
                    m_wallY = m_wallToY;
                }
                OnUpdateTransform();
            }
            Model.SetNodeMatrix("dropwall_door", Matrix.CreateTranslate(0, m_wallY, 0));
            TransformMatrix.SetXnaMatrix(m_transform.Matrix);
        }

        /// <summary>
        /// Snaps to the current target without changing it, so a lowered wall stays lowered after a
        /// reset.
        /// </summary>
        public override void Reset()
        {
            m_wallY = m_wallToY;
            base.Reset();
        }

        /// <summary>
        /// m_wallY stays at 0 until the next Update, so IsUp still returns true during that time.
        /// </summary>
        public void LowerWall()
        {
            m_wallToY = -5;
        }

        /// <summary>
        /// Raising is instant: both offset and target become 0 and the mesh moves at once.
        /// </summary>
        public void RaiseWall()
        {
            m_wallToY = 0;
            m_wallY = 0;
            OnUpdateTransform();
        }

        /// <summary>
        /// Exact comparison, so a wall that is still moving, even slightly below 0, counts as down.
        /// </summary>
        public bool IsUp()
        {
            return m_wallY == 0;
        }

        public override ReplayPropState GetState()
        {
            ReplayPropState state = base.GetState();
            state.Value = m_wallY;
            return state;
        }

        public override void ApplyState(ReplayPropState state)
        {
            base.ApplyState(state);
            m_wallY = state.Value;
        }

        /// <summary>
        /// Stores 1 for a fully raised wall and 0 for any other position.
        /// </summary>
        public override int GetSaveStateValue()
        {
            if (!IsUp()) return 0;
            return 1;
        }

        /// <summary>
        /// A nonzero value raises the wall; zero lowers it and then snaps straight to -5 without
        /// animating.
        /// </summary>
        public override void ApplySaveStateValue(int value)
        {
            if (value != 0)
            {
                RaiseWall();
            }
            else
            {
                LowerWall();
            }
            m_wallY = m_wallToY;
            OnUpdateTransform();
        }
    }
}
