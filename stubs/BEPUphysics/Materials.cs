// Stands in for BEPUphysics v1 Materials.Material (friction and bounciness of a body or mesh).
namespace BEPUphysics.Materials
{
	/// <summary>
	/// Per-pair values are blended when a pair is solved: the average of the kinetic frictions and
	/// the larger bounciness.
	/// </summary>
	public class Material
	{
		public float StaticFriction = 0.8f;
		public float KineticFriction = 0.6f;
		public float Bounciness = 0f;
	}
}
