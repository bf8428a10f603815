namespace Noodles
{
    /// <summary>
    /// The engine's maths helpers. Inside Noodles.* it stands in for System.Math: PI is a float,
    /// and the functions take and give floats (Sin and Cos also doubles).
    /// </summary>
    public static class Math
    {
        public const float PI = (float)System.Math.PI;

        public static int Min(int a, int b) { return System.Math.Min(a, b); }
        public static long Min(long a, long b) { return System.Math.Min(a, b); }
        public static float Min(float a, float b) { return System.Math.Min(a, b); }

        public static int Max(int a, int b) { return System.Math.Max(a, b); }
        public static long Max(long a, long b) { return System.Math.Max(a, b); }
        public static float Max(float a, float b) { return System.Math.Max(a, b); }

        public static long Abs(long a) { return System.Math.Abs(a); }
        public static float Abs(float a) { return System.Math.Abs(a); }

        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public static float Sqrt(float a) { return (float)System.Math.Sqrt(a); }
        public static float Sin(float a) { return (float)System.Math.Sin(a); }
        public static double Sin(double a) { return System.Math.Sin(a); }
        public static float Cos(float a) { return (float)System.Math.Cos(a); }
        public static double Cos(double a) { return System.Math.Cos(a); }
        public static float Atan(float a) { return (float)System.Math.Atan(a); }
        public static float Atan2(float y, float x) { return (float)System.Math.Atan2(y, x); }

        public static float ToRadians(float degrees) { return degrees * (PI / 180.0f); }

        /// <summary>
        /// Brings an angle into [0, 2 PI).
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            float twoPi = PI * 2.0f;
            angle %= twoPi;
            if (angle < 0) angle += twoPi;
            return angle;
        }

        /// <summary>
        /// Angle in radians of the line from one point to another: X goes with Cos, Y with Sin.
        /// </summary>
        public static float AngleBetweenPoints(Vector2 from, Vector2 to)
        {
            return Atan2(to.Y - from.Y, to.X - from.X);
        }
    }
}
