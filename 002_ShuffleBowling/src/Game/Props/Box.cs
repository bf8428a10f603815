/*
 * Wraps a BEPUphysics box body for a prop, sized either from a given edge or from a model's
 * bounding box extents. Initialize builds the body at the origin, dynamic when the mass is
 * positive and kinematic otherwise, and applies shared damping, friction and continuous collision
 * settings. The constructors that take a position then move the prop there.
 */
using System;
using BEPUphysics.Entities.Prefabs;

using Noodles;
using Noodles.N3D;

namespace ShuffleBowling.Game.Props
{
	public class Box : DynamicProp
	{
		public Box(String name, int size) : base(name)
		{
			// The size also serves as the mass, so size 2 makes a 2 by 2 by 2 box of mass 2, and
			// size 0 makes a kinematic one.
			ActorName = "box" + size;
			Initialize(size, size, size, size);
		}

		public Box(String name, N3DModel model, Vector3 position, float mass)
			: base(name, model, position)
		{
			BoundingBox bbox = model.GetBoundingBox();

			// Extents of the model's bounds; for example, a Min.X of -1 and a Max.X of 1 give a
			// width of 2.
			float width = (bbox.Max.X - bbox.Min.X);
			float height = (bbox.Max.Y - bbox.Min.Y);
			float length = (bbox.Max.Z - bbox.Min.Z);

			Initialize(width, height, length, mass);
		}
		
		public Box(String name, N3DModel model, Vector3 position) : base(name, model, position)
		{
			ActorName = name;
			
			BoundingBox bbox = model.GetBoundingBox();
			
			float width = (bbox.Max.X - bbox.Min.X);
			float height = (bbox.Max.Y - bbox.Min.Y);
			float length = (bbox.Max.Z - bbox.Min.Z);
			
			Initialize(width, height, length, 0.0f);
			
			this.Position = position;
		}
		
		public Box (String name, float width, float height, float length, Vector3 position)
			: base(name, position)
		{
			Initialize(width, height, length, 0.0f);
			
			this.Position = position;
		}
		
		void Initialize(float width, float height, float length, float mass)
		{
			// BEPUphysics builds a kinematic entity when no mass is given, so a zero or negative
			// mass yields a body that collisions cannot push.
			if (mass > 0.0f)
			{
				Body = new BEPUphysics.Entities.Prefabs.Box(Microsoft.Xna.Framework.Vector3.Zero, width, height, length, mass);
			}
			else
			{
				Body = new BEPUphysics.Entities.Prefabs.Box(Microsoft.Xna.Framework.Vector3.Zero, width, height, length);
			}

			// Lets code holding only the physics entity find this prop.
			Body.Tag = this;
			Body.LinearDamping = 0.6f;
			Body.AngularDamping = 0.6f;
			
			Body.Material.StaticFriction = 0.5f;
			Body.Material.KineticFriction = 0.5f;
			
			// Continuous updating keeps fast-moving boxes from passing through thin geometry
			// between steps.
			Body.PositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;
		}
	}
}
