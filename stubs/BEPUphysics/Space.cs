// Stands in for BEPUphysics v1 Space (the simulation), handing the work on to a Jitter2 World.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Paths.PathFollowing;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
	public class TimeStepSettings
	{
		public float TimeStepDuration = 1f / 60f;
		public int MaximumTimeStepsPerFrame = 3;
		internal float AccumulatedTime;
	}

	public class ForceUpdater
	{
		private readonly World m_world;

		internal ForceUpdater(World world)
		{
			m_world = world;
		}

		public Vector3 Gravity
		{
			get { return Conv.X(m_world.Gravity); }
			set { m_world.Gravity = Conv.J(value); }
		}
	}

	/// <summary>
	/// Runs fixed steps of TimeStepSettings.TimeStepDuration. Adding and removing while a step
	/// runs (from an event handler) takes effect when the step ends. Gravity starts at zero.
	/// </summary>
	public class Space : IBroadPhaseFilter, INarrowPhaseFilter
	{
		// A pair stops touching only after this many steps without a contact, so a body that
		// bounces while it settles does not end and begin again.
		private const int EndAfterSteps = 3;
		// Bodies this close still count as touching.
		private const float Margin = 0.04f;

		private readonly World m_world;
		private readonly List<Entity> m_entities = new List<Entity>();
		private readonly List<EntityMover> m_movers = new List<EntityMover>();
		private readonly List<Action> m_deferred = new List<Action>();
		private readonly Dictionary<long, CollidablePairHandler> m_pairs = new Dictionary<long, CollidablePairHandler>();
		private readonly HashSet<Arbiter> m_seen = new HashSet<Arbiter>();
		private readonly List<ContactInformation> m_found = new List<ContactInformation>();
		private readonly TriangleEdgeCollisionFilter m_edgeFilter = new TriangleEdgeCollisionFilter();
		private bool m_stepping;

		public TimeStepSettings TimeStepSettings { get; private set; }
		public ForceUpdater ForceUpdater { get; private set; }
		public ReadOnlyCollection<Entity> Entities { get; private set; }

		public Space()
		{
			m_world = new World();
			m_world.Gravity = JVector.Zero;
			m_world.SubstepCount = 1;
			m_world.SolveMode = Jitter2.SolveMode.Deterministic;
			m_world.BroadPhaseFilter = this;
			m_world.NarrowPhaseFilter = this;
			m_world.PreSubStep += OnPreSubStep;
			m_world.PostSubStep += OnPostSubStep;
			TimeStepSettings = new TimeStepSettings();
			ForceUpdater = new ForceUpdater(m_world);
			Entities = m_entities.AsReadOnly();
		}

		// ==== Membership

		public void Add(Entity entity)
		{
			m_entities.Add(entity);
			entity.Space = this;
			Run(delegate { entity.Attach(m_world); });
		}

		public void Remove(Entity entity)
		{
			m_entities.Remove(entity);
			entity.Space = null;
			entity.CollisionInformation.Removing = m_stepping;
			Run(delegate
			{
				entity.CollisionInformation.Removing = false;
				DropPairs(entity.CollisionInformation);
				entity.Detach();
			});
		}

		public void Add(StaticMesh mesh)
		{
			Run(delegate { mesh.Attach(m_world); });
		}

		public void Remove(StaticMesh mesh)
		{
			mesh.Removing = m_stepping;
			Run(delegate
			{
				mesh.Removing = false;
				DropPairs(mesh);
				mesh.Detach();
			});
		}

		public void Add(EntityMover mover)
		{
			m_movers.Add(mover);
		}

		public void Remove(EntityMover mover)
		{
			m_movers.Remove(mover);
		}

		private void Run(Action action)
		{
			if (m_stepping)
				m_deferred.Add(action);
			else
				action();
		}

		private void DropPairs(Collidable collidable)
		{
			List<long> keys = new List<long>();
			foreach (KeyValuePair<long, CollidablePairHandler> kv in m_pairs)
				if (kv.Value.CollidableA == collidable || kv.Value.CollidableB == collidable)
					keys.Add(kv.Key);
			foreach (long key in keys)
				m_pairs.Remove(key);
		}

		// ==== Stepping

		/// <summary>
		/// Adds dt to the time owed and runs as many whole steps as it covers, at most
		/// MaximumTimeStepsPerFrame; time beyond that cap is dropped.
		/// </summary>
		public void Update(float dt)
		{
			TimeStepSettings s = TimeStepSettings;
			s.AccumulatedTime += dt;
			int steps = 0;
			while (s.AccumulatedTime >= s.TimeStepDuration && steps < s.MaximumTimeStepsPerFrame)
			{
				s.AccumulatedTime -= s.TimeStepDuration;
				Step(s.TimeStepDuration);
				steps++;
			}
			if (s.AccumulatedTime >= s.TimeStepDuration)
				s.AccumulatedTime %= s.TimeStepDuration;
		}

		private void Step(float dt)
		{
			m_stepping = true;
			try
			{
				foreach (EntityMover mover in m_movers)
					mover.Update(dt);
				foreach (Entity entity in m_entities)
					if (entity.m_body != null) entity.ApplyDamping(dt);
				foreach (CollidablePairHandler pair in m_pairs.Values)
					pair.TouchedThisStep = false;

				m_world.Step(dt, false);

				List<CollidablePairHandler> begun = new List<CollidablePairHandler>();
				List<CollidablePairHandler> ended = new List<CollidablePairHandler>();
				List<long> stale = new List<long>();
				foreach (KeyValuePair<long, CollidablePairHandler> kv in m_pairs)
				{
					CollidablePairHandler pair = kv.Value;
					if (pair.TouchedThisStep)
					{
						pair.StepsApart = 0;
						if (!pair.Touching)
						{
							pair.Touching = true;
							begun.Add(pair);
						}
					}
					else if (pair.Touching)
					{
						if (!Near(pair) && ++pair.StepsApart >= EndAfterSteps)
						{
							pair.Touching = false;
							pair.DetectingRaised = false;
							ended.Add(pair);
						}
					}
					else
					{
						stale.Add(kv.Key);
					}
				}
				foreach (long key in stale)
					m_pairs.Remove(key);

				begun.Sort(ByIds);
				ended.Sort(ByIds);
				foreach (CollidablePairHandler pair in begun)
				{
					if (!pair.DetectingRaised)
					{
						pair.CollidableA.RaiseDetecting(pair.CollidableB, pair);
						pair.CollidableB.RaiseDetecting(pair.CollidableA, pair);
					}
					pair.CollidableA.RaiseDetected(pair.CollidableB, pair);
					pair.CollidableB.RaiseDetected(pair.CollidableA, pair);
				}
				foreach (CollidablePairHandler pair in ended)
				{
					pair.CollidableA.RaiseEnding(pair.CollidableB, pair);
					pair.CollidableB.RaiseEnding(pair.CollidableA, pair);
				}
			}
			finally
			{
				m_stepping = false;
			}
			List<Action> deferred = new List<Action>(m_deferred);
			m_deferred.Clear();
			foreach (Action action in deferred)
				action();
		}

		/// <summary>
		/// Whether the two shapes that last touched are still within Margin of each other. A body
		/// that comes to rest against another without pressing on it loses its Jitter2 contact, but
		/// the pair still counts as touching.
		/// </summary>
		private static bool Near(CollidablePairHandler pair)
		{
			RigidBodyShape sa = pair.ShapeA, sb = pair.ShapeB;
			if (sa == null || sb == null || sa.RigidBody == null || sb.RigidBody == null || !sa.RigidBody.IsValid || !sb.RigidBody.IsValid)
				return false;
			JQuaternion oa = sa.RigidBody.Orientation, ob = sb.RigidBody.Orientation;
			JVector pa = sa.RigidBody.Position, pb = sb.RigidBody.Position;
			JVector a, b, n;
			float distance;
			if (!NarrowPhase.Distance(sa, sb, oa, ob, pa, pb, out a, out b, out n, out distance))
				return true;
			return distance < Margin;
		}

		private static int ByIds(CollidablePairHandler x, CollidablePairHandler y)
		{
			return Key(x.CollidableA, x.CollidableB).CompareTo(Key(y.CollidableA, y.CollidableB));
		}

		private static long Key(Collidable a, Collidable b)
		{
			return a.Id < b.Id ? ((long)a.Id << 32) | (uint)b.Id : ((long)b.Id << 32) | (uint)a.Id;
		}

		private CollidablePairHandler GetPair(Collidable a, Collidable b)
		{
			long key = Key(a, b);
			CollidablePairHandler pair;
			if (!m_pairs.TryGetValue(key, out pair))
			{
				pair = new CollidablePairHandler { CollidableA = a, CollidableB = b };
				m_pairs.Add(key, pair);
			}
			return pair;
		}

		/// <summary>
		/// Jitter2 gives each arbiter one friction and restitution: the average kinetic friction
		/// and the larger bounciness of the two materials, refreshed before every solve.
		/// </summary>
		private void OnPreSubStep(TimeStep step)
		{
			m_seen.Clear();
			foreach (Entity entity in m_entities)
			{
				if (entity.m_body == null) continue;
				foreach (Arbiter arbiter in entity.m_body.Contacts)
				{
					if (!m_seen.Add(arbiter)) continue;
					Materials.Material a = ((Collidable)arbiter.Body1.Tag).PairMaterial;
					Materials.Material b = ((Collidable)arbiter.Body2.Tag).PairMaterial;
					ref ContactData data = ref arbiter.Handle.Data;
					data.Friction = (a.KineticFriction + b.KineticFriction) * 0.5f;
					data.Restitution = System.Math.Max(a.Bounciness, b.Bounciness);
				}
			}
		}

		/// <summary>
		/// After the solve, a pair starts touching when one of its contacts overlaps or took an
		/// impulse (a contact Jitter2 predicts ahead of an impact does not count), and keeps
		/// touching while Jitter2 keeps any of its contacts. The pair's contacts are refreshed with
		/// the impulses of this solve.
		/// </summary>
		private void OnPostSubStep(TimeStep step)
		{
			m_seen.Clear();
			foreach (Entity entity in m_entities)
			{
				if (entity.m_body == null) continue;
				foreach (Arbiter arbiter in entity.m_body.Contacts)
				{
					if (!m_seen.Add(arbiter)) continue;
					ref ContactData data = ref arbiter.Handle.Data;
					JVector p1 = arbiter.Body1.Position;
					JVector p2 = arbiter.Body2.Position;
					m_found.Clear();
					bool touches = false;
					for (int i = 0; i < 4; i++)
					{
						if ((data.UsageMask & (1u << i)) == 0) continue;
						ref ContactData.Contact c = ref ContactAt(ref data, i);
						JVector a = p1 + c.RelativePosition1;
						JVector b = p2 + c.RelativePosition2;
						touches |= c.Impulse > 0f || JVector.Dot(a - b, c.Normal) >= 0f;
						Contact contact = new Contact { Position = Conv.X((a + b) * 0.5f), Normal = Conv.X(c.Normal) };
						m_found.Add(new ContactInformation { Contact = contact, NormalForce = c.Impulse });
					}
					if (m_found.Count == 0) continue;
					CollidablePairHandler pair = GetPair((Collidable)arbiter.Body1.Tag, (Collidable)arbiter.Body2.Tag);
					if (!touches && !pair.Touching) continue;
					if (!pair.TouchedThisStep)
					{
						pair.m_contacts.Clear();
						pair.TouchedThisStep = true;
					}
					pair.m_contacts.AddRange(m_found);
				}
			}
		}

		private static ref ContactData.Contact ContactAt(ref ContactData data, int i)
		{
			switch (i)
			{
				case 0: return ref data.Contact0;
				case 1: return ref data.Contact1;
				case 2: return ref data.Contact2;
				default: return ref data.Contact3;
			}
		}

		// ==== Filters (Jitter2 calls these inside its step)

		private static CollisionRule Rule(Collidable a, Collidable b)
		{
			return CollisionRules.Resolve(a.m_rules, b.m_rules);
		}

		private static bool IsDynamic(Collidable c)
		{
			EntityCollidable e = c as EntityCollidable;
			return e != null && e.m_entity.IsDynamic;
		}

		bool IBroadPhaseFilter.Filter(IDynamicTreeProxy proxyA, IDynamicTreeProxy proxyB)
		{
			if (!World.DefaultDynamicTreeFilter(proxyA, proxyB)) return false;
			RigidBodyShape sa = proxyA as RigidBodyShape;
			RigidBodyShape sb = proxyB as RigidBodyShape;
			if (sa == null || sb == null) return true;
			Collidable a = (Collidable)sa.RigidBody.Tag;
			Collidable b = (Collidable)sb.RigidBody.Tag;
			// Static and kinematic things never collide with each other.
			if (!IsDynamic(a) && !IsDynamic(b)) return false;
			return Rule(a, b) != CollisionRule.NoBroadPhase;
		}

		/// <summary>
		/// Smooths mesh edges, raises DetectingInitialCollision for a pair that starts to overlap,
		/// drops contacts of collidables being removed, reports NoSolver pairs as touching without
		/// letting them push, and raises CreatingContact, whose handlers may move the contact and
		/// change its normal.
		/// </summary>
		bool INarrowPhaseFilter.Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB, ref JVector normal, ref float penetration)
		{
			if ((shapeA is TriangleShape || shapeB is TriangleShape) &&
				!m_edgeFilter.Filter(shapeA, shapeB, ref pointA, ref pointB, ref normal, ref penetration))
				return false;

			Collidable a = (Collidable)shapeA.RigidBody.Tag;
			Collidable b = (Collidable)shapeB.RigidBody.Tag;
			CollidablePairHandler pair = GetPair(a, b);
			pair.ShapeA = shapeA;
			pair.ShapeB = shapeB;
			Vector3 position = Conv.X((pointA + pointB) * 0.5f);
			Contact contact = new Contact { Position = position, Normal = Conv.X(normal) };

			if (!pair.Touching && !pair.DetectingRaised && penetration >= 0f)
			{
				pair.DetectingRaised = true;
				a.RaiseDetecting(b, pair);
				b.RaiseDetecting(a, pair);
			}
			if (a.Removing || b.Removing)
				return false;

			if (Rule(a, b) == CollisionRule.NoSolver)
			{
				if (penetration >= 0f && !pair.TouchedThisStep)
				{
					pair.m_contacts.Clear();
					pair.m_contacts.Add(new ContactInformation { Contact = contact });
					pair.TouchedThisStep = true;
				}
				return false;
			}

			if (pair.m_contacts.Count == 0)
				pair.m_contacts.Add(new ContactInformation { Contact = contact });
			a.RaiseCreatingContact(b, pair, contact);
			b.RaiseCreatingContact(a, pair, contact);

			JVector shift = Conv.J(contact.Position - position);
			pointA += shift;
			pointB += shift;
			Vector3 n = contact.Normal;
			if (n.LengthSquared() > 1e-12f)
			{
				n.Normalize();
				normal = Conv.J(n);
			}
			return true;
		}
	}

	/// <summary>
	/// Conversions between XNA and Jitter2 values.
	/// </summary>
	internal static class Conv
	{
		internal static JVector J(Vector3 v) { return new JVector(v.X, v.Y, v.Z); }
		internal static Vector3 X(JVector v) { return new Vector3(v.X, v.Y, v.Z); }
		internal static JQuaternion J(Quaternion q) { return new JQuaternion(q.X, q.Y, q.Z, q.W); }
		internal static Quaternion X(JQuaternion q) { return new Quaternion(q.X, q.Y, q.Z, q.W); }

		internal static MathExtensions.Matrix3X3 M(JSymmetricMatrix m)
		{
			return new MathExtensions.Matrix3X3
			{
				M11 = m.M11, M12 = m.M12, M13 = m.M13,
				M21 = m.M12, M22 = m.M22, M23 = m.M23,
				M31 = m.M13, M32 = m.M23, M33 = m.M33
			};
		}

		internal static JSymmetricMatrix J(MathExtensions.Matrix3X3 m)
		{
			return new JSymmetricMatrix(m.M11, m.M12, m.M13, m.M22, m.M23, m.M33);
		}
	}
}
