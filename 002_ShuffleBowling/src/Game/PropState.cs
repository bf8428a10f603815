using System;

namespace ShuffleBowling.Game
{
	/// <summary>
	/// One prop of a saved game. The starting position is kept apart from the current one, because
	/// a reset puts the prop back there (the rack position of a pin, the resting place of a puck).
	/// </summary>
	public class PropState
	{
		public String Name;
		public float X;
		public float Y;
		public float Z;
		public float StartX;
		public float StartY;
		public float StartZ;
		public int Rotation;
		public bool Enabled;
		public int PlayerId;
		public int Value;
	}
}
