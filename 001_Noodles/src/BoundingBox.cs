/*
 * Axis-aligned box stored as its minimum and maximum corners, with no checks.
 */
namespace Noodles
{
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }
}
