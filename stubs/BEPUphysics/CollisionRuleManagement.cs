// Stands in for BEPUphysics v1 CollisionRuleManagement (groups and rules that filter pairs).
using System.Collections.Generic;

namespace BEPUphysics.CollisionRuleManagement
{
	/// <summary>
	/// Ordered from least to most restrictive.
	/// </summary>
	public enum CollisionRule
	{
		Defer,
		Normal,
		NoSolver,
		NoBroadPhase
	}

	public class CollisionGroup
	{
	}

	public struct CollisionGroupPair
	{
		private readonly CollisionGroup m_a;
		private readonly CollisionGroup m_b;

		public CollisionGroupPair(CollisionGroup a, CollisionGroup b)
		{
			m_a = a;
			m_b = b;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is CollisionGroupPair)) return false;
			CollisionGroupPair o = (CollisionGroupPair)obj;
			return (o.m_a == m_a && o.m_b == m_b) || (o.m_a == m_b && o.m_b == m_a);
		}

		public override int GetHashCode()
		{
			// Order-free, so (a, b) and (b, a) find the same rule.
			return (m_a == null ? 0 : m_a.GetHashCode()) ^ (m_b == null ? 0 : m_b.GetHashCode());
		}
	}

	public class CollisionRules
	{
		public static Dictionary<CollisionGroupPair, CollisionRule> CollisionGroupRules = new Dictionary<CollisionGroupPair, CollisionRule>();

		public CollisionRule Personal = CollisionRule.Defer;
		public CollisionGroup Group;

		/// <summary>
		/// The stricter personal rule wins; with none, the rule of the two groups; else Normal.
		/// </summary>
		internal static CollisionRule Resolve(CollisionRules a, CollisionRules b)
		{
			CollisionRule personal = a.Personal > b.Personal ? a.Personal : b.Personal;
			if (personal != CollisionRule.Defer)
				return personal;
			CollisionRule rule;
			if (a.Group != null && b.Group != null && CollisionGroupRules.TryGetValue(new CollisionGroupPair(a.Group, b.Group), out rule))
				return rule;
			return CollisionRule.Normal;
		}
	}
}
