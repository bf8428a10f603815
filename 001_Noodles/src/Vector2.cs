/*
 * Two-component float vector with distance and subtraction, plus implicit conversions to and from
 * XNA's Vector2 so values cross that boundary without an explicit cast.
 */
namespace Noodles
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(0.0f, 0.0f); }
        }

        public static float Distance(Vector2 value1, Vector2 value2)
        {
            float dx = value1.X - value2.X;
            float dy = value1.Y - value2.Y;
            // Euclidean length of the difference, computed in double and narrowed to float; e.g.
            // (0,0) to (3,4) gives 5.
            return (float)System.Math.Sqrt(dx * dx + dy * dy);
        }

        public static Vector2 Subtract(Vector2 value1, Vector2 value2)
        {
            return new Vector2(value1.X - value2.X, value1.Y - value2.Y);
        }

        // ==== XNA boundary
        public static implicit operator Vector2(Microsoft.Xna.Framework.Vector2 v)
        {
            return new Vector2(v.X, v.Y);
        }

        public static implicit operator Microsoft.Xna.Framework.Vector2(Vector2 v)
        {
            return new Microsoft.Xna.Framework.Vector2(v.X, v.Y);
        }
    }
}
