/*
 * Serves as the base class for table objects, holding identity, placement, rotation and the hooks
 * the game calls around physics, replay and save state. Position, orientation, velocity and
 * friction are plain auto-properties here, which physics-backed subclasses override to forward to
 * a body. Alpha shows membership in a physics space: 0.5 outside a space and 1.0 once AddToSpace
 * runs. Reset restores StartingPosition, calls ResetOrientation and refreshes the transform with
 * an Update.
 */
using System;
using Noodles;
using Noodles.Game;
using Noodles.N3D;
using BEPUphysics;

namespace ShuffleBowling.Game.Props
{
    public class Prop : N3DActorObject
    {
        public enum ModelTypeEnum
        {
            Mesh,
            Box
        }

        /// <summary>
        /// Defaults to Mesh, the first enum value, unless a constructor sets it.
        /// </summary>
        protected ModelTypeEnum ModelType;
        /// <summary>
        /// Non-null exactly while a subclass has added the prop to a space; IsInSpace reads it.
        /// </summary>
        protected Space _space;

        public BaseGame Parent;
        public bool Enabled;
        public string Name;
        /// <summary>
        /// Yaw in degrees, kept to 0, 90, 180 or 270 by RotateClockwise.
        /// </summary>
        public int Rotation;
        /// <summary>
        /// Set to -1 when the prop belongs to no player.
        /// </summary>
        public int PlayerId;

        // These are only for ModelType Box.
        protected float Width { get; set; }
        public float Height { get; set; }
        protected float Length { get; set; }

        public virtual Vector3 Position { get; set; }
        public virtual Vector3 StartingPosition { get; set; }
        public virtual Vector3 TempPosition { get; set; }

        public virtual Quaternion Orientation { get; set; }
        public virtual Quaternion StartingOrientation { get; set; }

        public virtual Vector3 Velocity { get; set; }

        public virtual float KineticFriction { get; set; }
        public virtual float StaticFriction { get; set; }
        public virtual float Bounciness { get; set; }

        public Prop()
        {
            PlayerId = -1;
        }

        public Prop(string name)
        {
            Name = String.Intern(name);
            PlayerId = -1;

            // Model and animation are both loaded from the path Models/ followed by the name.
            Initialize(name, "Models/" + name, null, null);
            LoadAnimation("Models/" + name);

            Enabled = true;
            // Starts semi-transparent, as it is not yet in a physics space.
            SetAlpha(0.5f);
        }

        public Prop(string name, N3DModel model)
        {
            Name = String.Intern(name);
            PlayerId = -1;

            Initialize(name, null, null);
            SetModel(model);
            SetAnimation(model);
            
            Enabled = true;
            SetAlpha(0.5f);
        }

        public virtual void Dispose()
        {
            RemoveFromSpace();
        }

        public virtual void Reset()
        {
            Position = StartingPosition;
            ResetOrientation();

            // A fresh GameTime pushes the restored position into the transform without waiting for
            // the next frame.
            Update(new GameTime());
        }

        public virtual void ResetOrientation()
        {
        }

        public virtual bool IsActive()
        {
            return false;
        }

        public virtual bool IsRotationAllowed()
        {
            // Names listed here can never be rotated; all others can.
            switch (Name)
            {
                case "bumper_XL":
                case "coin":
                case "zone1":
                case "zone1_sm":
                case "zone2":
                case "zone2_sm":
                case "zone3":
                case "zone3_sm":
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if this prop needs cleaning up.
        /// </summary>
        public virtual bool Cleanup()
        {
            // Moving 0.2 or more from StartingPosition counts as displaced.
            return Vector3.Distance(Position, StartingPosition) >= 0.2f;
        }

        public virtual void RotateClockwise()
        {
            Rotation += 90;
            // Wraps to keep Rotation below 360: 270 plus 90 becomes 0.
            if (Rotation >= 360)
                Rotation -= 360;
        }

        public virtual bool IsInSpace()
        {
            return _space != null;
        }

        public virtual void AddToSpace(Space space)
        {
            SetAlpha(1.0f);
        }

        public virtual void RemoveFromSpace()
        {
            SetAlpha(0.5f);
        }

        public virtual void SpaceUpdated()
        {
        }

        public virtual ReplayPropState GetState()
        {
            ReplayPropState state = new ReplayPropState();
            // Replay frames store only the transform matrix here; subclasses add extra values.
            state.Transform = TransformMatrix;
            return state;
        }

        public virtual void ApplyState(ReplayPropState state)
        {
            SetMatrix(state.Transform);
        }

        public virtual int GetSaveStateValue()
        {
            return 0;
        }

        public virtual void ApplySaveStateValue(int value)
        {
        }

        public virtual Matrix GetWorldTransform()
        {
            return GetTransform();
        }

    }
}
