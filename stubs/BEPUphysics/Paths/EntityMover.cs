// Stands in for BEPUphysics v1 Paths.PathFollowing.EntityMover (drives an entity to a target).
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Paths.PathFollowing
{
	/// <summary>
	/// Before each step, a kinematic entity is given the velocity that reaches TargetPosition in that
	/// step. A dynamic one is pulled there by a motor whose force is capped by MaximumForce.
	/// </summary>
	public class EntityMover
	{
		private readonly Entity m_entity;

		public Vector3 TargetPosition;
		public MoverMotor LinearMotor { get; private set; }

		public EntityMover(Entity entity)
		{
			m_entity = entity;
			TargetPosition = entity.Position;
			LinearMotor = new MoverMotor();
		}

		internal void Update(float dt)
		{
			Vector3 velocity = (TargetPosition - m_entity.Position) / dt;
			if (!m_entity.IsDynamic)
			{
				m_entity.LinearVelocity = velocity;
				return;
			}
			// The impulse that would reach the target, limited to MaximumForce over the step.
			Vector3 impulse = (velocity - m_entity.LinearVelocity) * m_entity.Mass;
			float max = LinearMotor.Settings.MaximumForce * dt;
			if (impulse.Length() > max)
				impulse *= max / impulse.Length();
			m_entity.LinearVelocity += impulse / m_entity.Mass;
		}

		public class MoverMotor
		{
			public MotorSettings Settings { get; private set; }

			internal MoverMotor()
			{
				Settings = new MotorSettings();
			}
		}

		public class MotorSettings
		{
			public float MaximumForce = float.MaxValue;
		}
	}
}
