using Noodles;

namespace ShuffleBowling.Game
{
	/// <summary>
	/// One prop in one recorded frame: its render transform and a prop-specific value (coin
	/// collected, wall height, mole or pusher phase).
	/// </summary>
	public class ReplayPropState
	{
		public Matrix Transform;
		public float Value;
	}
}
