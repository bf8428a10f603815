namespace Noodles.Input
{
    /// <summary>
    /// The engine sets Pressed, Moved, Released and Invalid. The other names are the ones the
    /// game tests, joined to the engine's values: a touch that just began is Pressed.
    /// Invalid is 0, so a default TouchLocation (FindById's "not found") reads Invalid.
    /// </summary>
    public enum TouchState
    {
        Invalid = 0,
        Pressed,
        Moved,
        Released,

        Press = Pressed,
        JustPressed = Pressed,
        TouchBegin = Pressed,
        New = Pressed,
        Move = Moved,
        Release = Released
    }
}
