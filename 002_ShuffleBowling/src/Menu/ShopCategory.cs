namespace ShuffleBowling.Menu
{
	/// <summary>
	/// The shop's tabs in on-screen order; the value is the index of the category icon.
	/// </summary>
	public enum ShopCategory
	{
		Pucks = 0,
		Pins,
		Tables,
		Frames,
		Miscellaneous
	}
}
