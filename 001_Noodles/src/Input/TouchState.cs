namespace Noodles.Input
{
    /// <summary>
    /// The state of a touch point, as XNA's TouchLocationState: Pressed when it begins.
    /// Invalid is 0, so a default TouchLocation (FindById's "not found") reads Invalid.
    /// </summary>
    public enum TouchState
    {
        Invalid = 0,
        Pressed,
        Moved,
        Released
    }
}
