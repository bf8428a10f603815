namespace ShuffleBowling.Game
{
	/// <summary>
	/// The turn phases of a game. None is the state before the first one and after the game has
	/// finished; SavedGameData stores this enum in its XML.
	/// </summary>
	public enum GameState
	{
		None,
		Ready,
		Aiming,
		PhysicsSimulation,
		Replay,
		Scoring
	}
}
