// Stands in for BEPUphysics v1 Collidables.Events (the contact events a collidable raises).
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace BEPUphysics.Collidables.Events
{
	public delegate void CreatingContactEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair, Contact contact);
	public delegate void DetectingInitialCollisionEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);
	public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);
	public delegate void CollisionEndingEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);
	public delegate void CollisionEndedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

	/// <summary>
	/// Raised inside a step, as contacts are found: CreatingContact for each contact (it may change
	/// the contact's position and normal) and DetectingInitialCollision when a pair first touches
	/// (removing a collidable there stops the contact from pushing). Raised after the step, with the
	/// solver's impulses: InitialCollisionDetected for a pair that started touching, then
	/// CollisionEnding and CollisionEnded for one that stopped.
	/// </summary>
	public class ContactEventManager<T> where T : Collidable
	{
		private readonly T m_owner;

		public event CreatingContactEventHandler<T> CreatingContact;
		public event DetectingInitialCollisionEventHandler<T> DetectingInitialCollision;
		public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;
		public event CollisionEndingEventHandler<T> CollisionEnding;
		public event CollisionEndedEventHandler<T> CollisionEnded;

		internal ContactEventManager(T owner)
		{
			m_owner = owner;
		}

		internal void RaiseCreatingContact(Collidable other, CollidablePairHandler pair, Contact contact)
		{
			if (CreatingContact != null) CreatingContact(m_owner, other, pair, contact);
		}

		internal void RaiseDetecting(Collidable other, CollidablePairHandler pair)
		{
			if (DetectingInitialCollision != null) DetectingInitialCollision(m_owner, other, pair);
		}

		internal void RaiseDetected(Collidable other, CollidablePairHandler pair)
		{
			if (InitialCollisionDetected != null) InitialCollisionDetected(m_owner, other, pair);
		}

		internal void RaiseEnding(Collidable other, CollidablePairHandler pair)
		{
			if (CollisionEnding != null) CollisionEnding(m_owner, other, pair);
			if (CollisionEnded != null) CollisionEnded(m_owner, other, pair);
		}
	}
}
