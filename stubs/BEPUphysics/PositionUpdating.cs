// Stands in for BEPUphysics v1 PositionUpdating.PositionUpdateMode (continuous collision switch).
namespace BEPUphysics.PositionUpdating
{
	public enum PositionUpdateMode
	{
		Discrete,
		Continuous
	}
}
