/*
 * Four-component float vector transformed by a Noodles Matrix as a row vector, either into a new
 * value or in place.
 */
namespace Noodles
{
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            // Full row-vector product over all four rows: W = 1 adds the M41–M44 row once, as for
            // a point, and W = 0 drops it, as for a direction.
            return new Vector4(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
                               v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
        }

        /// <summary>
        /// Transforms this vector in place.
        /// </summary>
        public void Transform(Matrix m)
        {
            this = Transform(this, m);
        }
    }
}
