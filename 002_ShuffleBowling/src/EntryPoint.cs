/*
 * Creates the "ShuffleBowling" BowlingShell when the framework asks for its shell.
 */
using Noodles.Game;

namespace ShuffleBowling
{
public class EntryPoint : XnaGame
{
	public EntryPoint()
	{

	}

	public override NoodlesGame CreateShell()
	{
		return new BowlingShell("ShuffleBowling");
	}
}
}
