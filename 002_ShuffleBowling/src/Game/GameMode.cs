namespace ShuffleBowling.Game
{
	/// <summary>
	/// Stored as a number in the "saved_game_mode" setting, so the order must not change; Bowling
	/// must stay 0.
	/// </summary>
	public enum GameMode
	{
		Bowling = 0,
		Shuffleboard,
		Challenge,
		Editor,
		Practice,
		Shuffleboard_2P
	}
}
