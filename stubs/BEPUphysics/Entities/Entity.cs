// Stands in for BEPUphysics v1 Entities.Entity (a rigid body), backed by a Jitter2 RigidBody.
using System.Collections.Generic;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUphysics.EntityStateManagement;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using BEPUphysics.PositionUpdating;
using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
	/// <summary>
	/// A rigid body. It keeps its own state until it joins a Space; while in one, the Jitter2 body
	/// holds the state. A mass of 0 makes it kinematic: it moves only by its velocity and nothing
	/// pushes it.
	/// </summary>
	public class Entity
	{
		// The shapes, each placed relative to the centre of mass.
		private readonly List<CompoundShapeEntry> m_shapes;
		private readonly float m_mass;
		private Matrix3X3 m_localInertiaInverse;

		private Vector3 m_position;
		private Quaternion m_orientation = Quaternion.Identity;
		private Vector3 m_linearVelocity;
		private Vector3 m_angularVelocity;
		private bool m_affectedByGravity = true;
		private PositionUpdateMode m_positionUpdateMode;

		internal RigidBody m_body;

		public float LinearDamping = 0.03f;
		public float AngularDamping = 0.15f;
		public Material Material = new Material();
		public object Tag;

		public EntityCollidable CollisionInformation { get; private set; }
		public EntityBufferedStates BufferedStates { get; private set; }
		public Space Space { get; internal set; }

		internal Entity(List<CompoundShapeEntry> shapes, float mass)
		{
			m_shapes = shapes;
			m_mass = mass;
			CollisionInformation = new EntityCollidable(this);
			BufferedStates = new EntityBufferedStates(this);

			if (mass > 0)
			{
				// Inertia about the centre of mass: each shape's unit-density inertia scaled to the
				// mass share its weight gives it.
				float totalWeight = 0;
				foreach (CompoundShapeEntry e in shapes)
					totalWeight += e.Weight;
				JSymmetricMatrix inertia = JSymmetricMatrix.Zero;
				foreach (CompoundShapeEntry e in shapes)
				{
					JSymmetricMatrix shapeInertia;
					JVector com;
					float volume;
					Place(e, Vector3.Zero).CalculateMassInertia(out shapeInertia, out com, out volume);
					inertia = inertia + shapeInertia * (mass * e.Weight / totalWeight / volume);
				}
				JSymmetricMatrix inverse;
				JSymmetricMatrix.Inverse(inertia, out inverse);
				m_localInertiaInverse = Conv.M(inverse);
			}
		}

		private static RigidBodyShape Place(CompoundShapeEntry e, Vector3 localPosition)
		{
			RigidBodyShape shape = e.Shape.CreateShape();
			Vector3 offset = e.Position + localPosition;
			return offset == Vector3.Zero ? shape : new TransformedShape(shape, Conv.J(offset));
		}

		// ==== Pose and motion

		public Vector3 Position
		{
			get { return m_body != null ? Conv.X(m_body.Position) : m_position; }
			set
			{
				m_position = value;
				if (m_body != null) m_body.Position = Conv.J(value);
			}
		}

		public Quaternion Orientation
		{
			get { return m_body != null ? Conv.X(m_body.Orientation) : m_orientation; }
			set
			{
				m_orientation = value;
				if (m_body != null) m_body.Orientation = Conv.J(value);
			}
		}

		public Matrix3X3 OrientationMatrix
		{
			get
			{
				Quaternion q = Orientation;
				Matrix3X3 m;
				Matrix3X3.CreateFromQuaternion(ref q, out m);
				return m;
			}
			set { Orientation = Quaternion.CreateFromRotationMatrix(value.ToMatrix()); }
		}

		public Matrix WorldTransform
		{
			get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
			set
			{
				Orientation = Quaternion.CreateFromRotationMatrix(value);
				Position = value.Translation;
			}
		}

		public Vector3 LinearVelocity
		{
			get { return m_body != null ? Conv.X(m_body.Velocity) : m_linearVelocity; }
			set
			{
				m_linearVelocity = value;
				if (m_body != null) m_body.Velocity = Conv.J(value);
			}
		}

		public Vector3 AngularVelocity
		{
			get { return m_body != null ? Conv.X(m_body.AngularVelocity) : m_angularVelocity; }
			set
			{
				m_angularVelocity = value;
				if (m_body != null) m_body.AngularVelocity = Conv.J(value);
			}
		}

		/// <summary>
		/// Sets the velocity to momentum / mass (a kinematic entity has no mass and stops).
		/// </summary>
		public Vector3 LinearMomentum
		{
			set { LinearVelocity = m_mass > 0 ? value / m_mass : Vector3.Zero; }
		}

		/// <summary>
		/// Sets the angular velocity to the world inverse inertia times the momentum.
		/// </summary>
		public Vector3 AngularMomentum
		{
			set
			{
				Quaternion q = Orientation;
				Vector3 local = Vector3.Transform(value, Quaternion.Conjugate(q));
				Matrix3X3 i = m_localInertiaInverse;
				Vector3 w = new Vector3(
					local.X * i.M11 + local.Y * i.M21 + local.Z * i.M31,
					local.X * i.M12 + local.Y * i.M22 + local.Z * i.M32,
					local.X * i.M13 + local.Y * i.M23 + local.Z * i.M33);
				AngularVelocity = Vector3.Transform(w, q);
			}
		}

		// ==== Mass and behaviour

		/// <summary>
		/// Inverse inertia in the entity's own axes. Zero terms lock rotation about that axis.
		/// </summary>
		public Matrix3X3 LocalInertiaTensorInverse
		{
			get { return m_localInertiaInverse; }
			set
			{
				m_localInertiaInverse = value;
				if (m_body != null && m_mass > 0) m_body.SetMassInertia(Conv.J(value), 1f / m_mass, true);
			}
		}

		public bool IsAffectedByGravity
		{
			get { return m_affectedByGravity; }
			set
			{
				m_affectedByGravity = value;
				if (m_body != null) m_body.AffectedByGravity = value;
			}
		}

		/// <summary>
		/// Continuous turns on Jitter2's swept collision, so fast bodies cannot pass through thin
		/// ones between steps.
		/// </summary>
		public PositionUpdateMode PositionUpdateMode
		{
			get { return m_positionUpdateMode; }
			set
			{
				m_positionUpdateMode = value;
				if (m_body != null) m_body.EnableCcd = value == PositionUpdateMode.Continuous;
			}
		}

		internal bool IsDynamic
		{
			get { return m_mass > 0; }
		}

		internal float Mass
		{
			get { return m_mass; }
		}

		// ==== Space membership

		internal void Attach(World world)
		{
			m_body = world.CreateRigidBody();
			m_body.Tag = CollisionInformation;
			AddShapes();
			if (m_mass > 0)
				m_body.SetMassInertia(Conv.J(m_localInertiaInverse), 1f / m_mass, true);
			else
				m_body.MotionType = MotionType.Kinematic;
			m_body.Orientation = Conv.J(m_orientation);
			m_body.Position = Conv.J(m_position);
			m_body.Velocity = Conv.J(m_linearVelocity);
			m_body.AngularVelocity = Conv.J(m_angularVelocity);
			m_body.AffectedByGravity = m_affectedByGravity;
			m_body.EnableCcd = m_positionUpdateMode == PositionUpdateMode.Continuous;
			// The speed below which a body may fall asleep.
			m_body.DeactivationThreshold = (0.265f, 0.265f);
		}

		internal void Detach()
		{
			m_position = Conv.X(m_body.Position);
			m_orientation = Conv.X(m_body.Orientation);
			m_linearVelocity = Conv.X(m_body.Velocity);
			m_angularVelocity = Conv.X(m_body.AngularVelocity);
			m_body.World.Remove(m_body);
			m_body = null;
		}

		internal void RebuildShapes()
		{
			if (m_body == null) return;
			m_body.ClearShapes(MassInertiaUpdateMode.Preserve);
			AddShapes();
		}

		private void AddShapes()
		{
			foreach (CompoundShapeEntry e in m_shapes)
				m_body.AddShape(Place(e, CollisionInformation.LocalPosition), MassInertiaUpdateMode.Preserve);
		}

		/// <summary>
		/// Turns damping given as the fraction of velocity lost per second into Jitter2's fraction
		/// lost per step.
		/// </summary>
		internal void ApplyDamping(float dt)
		{
			m_body.Damping = (1f - (float)System.Math.Pow(1f - LinearDamping, dt), 1f - (float)System.Math.Pow(1f - AngularDamping, dt));
		}
	}
}

namespace BEPUphysics.EntityStateManagement
{
	using BEPUphysics.Entities;

	/// <summary>
	/// Read access to an entity's state for drawing. Nothing is interpolated here, so these are
	/// the states after the last step.
	/// </summary>
	public class EntityBufferedStates
	{
		public EntityStateReader InterpolatedStates { get; private set; }

		internal EntityBufferedStates(Entity entity)
		{
			InterpolatedStates = new EntityStateReader(entity);
		}
	}

	public class EntityStateReader
	{
		private readonly Entity m_entity;

		internal EntityStateReader(Entity entity)
		{
			m_entity = entity;
		}

		public Vector3 Position
		{
			get { return m_entity.Position; }
		}

		public Matrix WorldTransform
		{
			get { return m_entity.WorldTransform; }
		}
	}
}
