namespace Noodles.Input
{
    /// <summary>
    /// One touch point. A value type: TouchDevice copies it, edits the copy and stores it back with
    /// TouchCollection.Set. Time is when the point was first seen, in milliseconds of game time.
    /// </summary>
    public struct TouchLocation
    {
        public int Id;
        public float X;
        public float Y;
        public float PreviousX;
        public float PreviousY;
        public TouchState State;
        public TouchState PreviousState;
        public long Time;
    }
}
