// Stands in for BEPUphysics v1 pair handlers and contacts (NarrowPhaseSystems.Pairs, CollisionTests).
using System.Collections.Generic;
using BEPUphysics.Collidables;
using Microsoft.Xna.Framework;

namespace BEPUphysics.CollisionTests
{
	/// <summary>
	/// A contact point in world space. The normal pushes the pair's second collidable away from the
	/// first.
	/// </summary>
	public class Contact
	{
		public Vector3 Position;
		public Vector3 Normal;
		public float PenetrationDepth;
	}
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
	using BEPUphysics.CollisionTests;

	public struct ContactInformation
	{
		public Contact Contact;
		/// <summary>
		/// The normal impulse the solver applied at this contact in the last step.
		/// </summary>
		public float NormalForce;
	}

	/// <summary>
	/// Two collidables that touch or have touched; one handler serves both of them.
	/// </summary>
	public class CollidablePairHandler
	{
		internal readonly List<ContactInformation> m_contacts = new List<ContactInformation>();

		internal Collidable CollidableA;
		internal Collidable CollidableB;

		public IReadOnlyList<ContactInformation> Contacts
		{
			get { return m_contacts; }
		}

		// Bookkeeping for Space: whether the pair counts as touching, and how many steps ago it
		// last had a contact.
		internal bool Touching;
		internal int StepsApart;
		internal bool TouchedThisStep;
		internal bool DetectingRaised;
		internal Jitter2.Collision.Shapes.RigidBodyShape ShapeA, ShapeB;
	}
}
