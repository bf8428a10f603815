// Stands in for BEPUphysics v1 CollisionShapes (entity shapes, compound entries, mesh sidedness).
using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.CollisionShapes
{
	/// <summary>
	/// Describes a shape; the Jitter2 shape is made when a body is built from it.
	/// </summary>
	public abstract class EntityShape
	{
		internal abstract RigidBodyShape CreateShape();
	}

	public class CompoundShapeEntry
	{
		internal EntityShape Shape;
		internal Vector3 Position;
		internal float Weight;

		public CompoundShapeEntry(EntityShape shape, Vector3 position, float weight)
		{
			Shape = shape;
			Position = position;
			Weight = weight;
		}
	}
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
	/// <summary>
	/// A capsule along Y; length is the straight part between the two caps.
	/// </summary>
	public class CapsuleShape : EntityShape
	{
		private readonly float m_length, m_radius;

		public CapsuleShape(float length, float radius)
		{
			m_length = length;
			m_radius = radius;
		}

		internal override RigidBodyShape CreateShape()
		{
			return new Jitter2.Collision.Shapes.CapsuleShape(m_radius, m_length);
		}
	}

	/// <summary>
	/// A cylinder along Y.
	/// </summary>
	public class CylinderShape : EntityShape
	{
		private readonly float m_height, m_radius;

		public CylinderShape(float height, float radius)
		{
			m_height = height;
			m_radius = radius;
		}

		internal override RigidBodyShape CreateShape()
		{
			return new Jitter2.Collision.Shapes.CylinderShape(m_height, m_radius);
		}
	}

	internal class BoxShape : EntityShape
	{
		private readonly float m_width, m_height, m_length;

		public BoxShape(float width, float height, float length)
		{
			m_width = width;
			m_height = height;
			m_length = length;
		}

		internal override RigidBodyShape CreateShape()
		{
			return new Jitter2.Collision.Shapes.BoxShape(m_width, m_height, m_length);
		}
	}

	/// <summary>
	/// Which face of a mesh triangle collides. Only counterclockwise (the front seen with the
	/// vertices wound counterclockwise) is offered: Jitter2's triangle filter drops contacts aimed
	/// at the back face.
	/// </summary>
	public enum TriangleSidedness
	{
		Counterclockwise
	}
}
