// Stands in for BEPUphysics v1 collidables (BroadPhaseEntry, Collidable, EntityCollidable, StaticMesh).
using System.Collections.Generic;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionTests;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Jitter2;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.BroadPhaseSystems
{
	public abstract class BroadPhaseEntry
	{
		public object Tag { get; set; }
	}
}

namespace BEPUphysics.Collidables
{
	using BEPUphysics.BroadPhaseSystems;

	/// <summary>
	/// Something that takes part in collisions. Its Jitter2 body carries it as the body's Tag.
	/// </summary>
	public abstract class Collidable : BroadPhaseEntry
	{
		private static int s_nextId;
		// Creation order, so events raised in the same step go out in a fixed order.
		internal readonly int Id = ++s_nextId;

		internal CollisionRules m_rules = new CollisionRules();
		// Set while a removal asked for during a step waits for the step to end.
		internal bool Removing;
		internal abstract Material PairMaterial { get; }

		internal abstract void RaiseCreatingContact(Collidable other, CollidablePairHandler pair, Contact contact);
		internal abstract void RaiseDetecting(Collidable other, CollidablePairHandler pair);
		internal abstract void RaiseDetected(Collidable other, CollidablePairHandler pair);
		internal abstract void RaiseEnding(Collidable other, CollidablePairHandler pair);
	}

	/// <summary>
	/// An immovable triangle mesh; it can be moved by setting WorldTransform (a teleport).
	/// </summary>
	public class StaticMesh : Collidable
	{
		private readonly JVector[] m_vertices;
		private readonly int[] m_indices;
		private AffineTransform m_worldTransform;
		internal RigidBody m_body;

		public ContactEventManager<StaticMesh> Events { get; private set; }
		public Material Material { get; private set; }
		public TriangleSidedness Sidedness { get; set; }
		/// <summary>
		/// Jitter2's triangle filter always smooths contacts at shared edges (and drops back-face
		/// contacts, which gives the counterclockwise sidedness).
		/// </summary>
		public bool ImproveBoundaryBehavior { get; set; }

		public StaticMesh(Vector3[] vertices, int[] indices, AffineTransform worldTransform)
		{
			m_vertices = new JVector[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
				m_vertices[i] = Conv.J(vertices[i]);
			m_indices = indices;
			m_worldTransform = worldTransform;
			Events = new ContactEventManager<StaticMesh>(this);
			Material = new Material();
		}

		public AffineTransform WorldTransform
		{
			get { return m_worldTransform; }
			set
			{
				m_worldTransform = value;
				if (m_body != null) Place();
			}
		}

		internal override Material PairMaterial { get { return Material; } }

		internal void Attach(World world)
		{
			m_body = world.CreateRigidBody();
			m_body.Tag = this;
			TriangleMesh mesh = new TriangleMesh(m_vertices, m_indices, true);
			m_body.AddShapes(TriangleShape.CreateAllShapes(mesh), MassInertiaUpdateMode.Preserve);
			m_body.MotionType = MotionType.Static;
			Place();
		}

		internal void Detach()
		{
			m_body.World.Remove(m_body);
			m_body = null;
		}

		private void Place()
		{
			Matrix m = m_worldTransform.LinearTransform.ToMatrix();
			m_body.Orientation = Conv.J(Quaternion.CreateFromRotationMatrix(m));
			m_body.Position = Conv.J(m_worldTransform.Translation);
		}

		internal override void RaiseCreatingContact(Collidable other, CollidablePairHandler pair, Contact contact) { Events.RaiseCreatingContact(other, pair, contact); }
		internal override void RaiseDetecting(Collidable other, CollidablePairHandler pair) { Events.RaiseDetecting(other, pair); }
		internal override void RaiseDetected(Collidable other, CollidablePairHandler pair) { Events.RaiseDetected(other, pair); }
		internal override void RaiseEnding(Collidable other, CollidablePairHandler pair) { Events.RaiseEnding(other, pair); }
	}
}

namespace BEPUphysics.Collidables.MobileCollidables
{
	/// <summary>
	/// The collision side of an Entity.
	/// </summary>
	public class EntityCollidable : Collidable
	{
		internal readonly Entity m_entity;
		private Vector3 m_localPosition;

		public ContactEventManager<EntityCollidable> Events { get; private set; }

		public CollisionRules CollisionRules
		{
			get { return m_rules; }
		}

		/// <summary>
		/// Offset of the shape from the entity's centre of mass; the inertia is kept as it was.
		/// </summary>
		public Vector3 LocalPosition
		{
			get { return m_localPosition; }
			set
			{
				m_localPosition = value;
				m_entity.RebuildShapes();
			}
		}

		internal EntityCollidable(Entity entity)
		{
			m_entity = entity;
			Events = new ContactEventManager<EntityCollidable>(this);
		}

		internal override Material PairMaterial { get { return m_entity.Material; } }

		internal override void RaiseCreatingContact(Collidable other, CollidablePairHandler pair, Contact contact) { Events.RaiseCreatingContact(other, pair, contact); }
		internal override void RaiseDetecting(Collidable other, CollidablePairHandler pair) { Events.RaiseDetecting(other, pair); }
		internal override void RaiseDetected(Collidable other, CollidablePairHandler pair) { Events.RaiseDetected(other, pair); }
		internal override void RaiseEnding(Collidable other, CollidablePairHandler pair) { Events.RaiseEnding(other, pair); }
	}
}
