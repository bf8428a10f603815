// Stands in for BEPUphysics v1 Entities.Prefabs (Box, Cylinder, CompoundBody).
using System.Collections.Generic;
using BEPUphysics.CollisionShapes;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities.Prefabs
{
	/// <summary>
	/// Without a mass the box is kinematic.
	/// </summary>
	public class Box : Entity
	{
		public Box(Vector3 position, float width, float height, float length)
			: this(position, width, height, length, 0f)
		{
		}

		public Box(Vector3 position, float width, float height, float length, float mass)
			: base(new List<CompoundShapeEntry> { new CompoundShapeEntry(new BoxShape(width, height, length), Vector3.Zero, 1f) }, mass)
		{
			Position = position;
		}
	}

	/// <summary>
	/// A cylinder along Y. Without a mass it is kinematic.
	/// </summary>
	public class Cylinder : Entity
	{
		public Cylinder(Vector3 position, float height, float radius)
			: this(position, height, radius, 0f)
		{
		}

		public Cylinder(Vector3 position, float height, float radius, float mass)
			: base(new List<CompoundShapeEntry> { new CompoundShapeEntry(new CylinderShape(height, radius), Vector3.Zero, 1f) }, mass)
		{
			Position = position;
		}
	}

	/// <summary>
	/// Several shapes as one body. The body sits at the weighted centre of the entries, and the
	/// shapes are placed around it.
	/// </summary>
	public class CompoundBody : Entity
	{
		public CompoundBody(IList<CompoundShapeEntry> shapes, float mass)
			: base(Recentre(shapes), mass)
		{
			Position = Centre(shapes);
		}

		private static Vector3 Centre(IList<CompoundShapeEntry> shapes)
		{
			Vector3 sum = Vector3.Zero;
			float weight = 0;
			foreach (CompoundShapeEntry e in shapes)
			{
				sum += e.Position * e.Weight;
				weight += e.Weight;
			}
			return sum / weight;
		}

		private static List<CompoundShapeEntry> Recentre(IList<CompoundShapeEntry> shapes)
		{
			Vector3 centre = Centre(shapes);
			List<CompoundShapeEntry> result = new List<CompoundShapeEntry>();
			foreach (CompoundShapeEntry e in shapes)
				result.Add(new CompoundShapeEntry(e.Shape, e.Position - centre, e.Weight));
			return result;
		}
	}
}
