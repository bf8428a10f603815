/*
 * Three-component float vector used as a row vector: points and directions multiply a Noodles
 * Matrix from the left, so the fourth row (M41–M43) carries translation. The static helpers return
 * new values, while the instance Transform overwrites the vector itself. Implicit conversions let
 * it pass to and from XNA's Vector3.
 */
namespace Noodles
{
    /// <summary>
    /// Row vector: it transforms as v * M, as XNA's does.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copy constructor; because the type is a struct, plain assignment copies in the same way.
        /// </summary>
        public Vector3(Vector3 vector)
        {
            X = vector.X;
            Y = vector.Y;
            Z = vector.Z;
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0.0f, 0.0f, 0.0f); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0.0f, 1.0f, 0.0f); }
        }

        public float Length()
        {
            return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            // Length of value1 − value2, e.g. (1,2,2) to (0,0,0) gives 3.
            return Subtract(value1, value2).Length();
        }

        public static Vector3 Add(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }

        public static Vector3 Subtract(Vector3 value1, Vector3 value2)
        {
            return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z);
        }

        public static Vector3 Multiply(Vector3 value, float scale)
        {
            return new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3 Normalize(Vector3 value)
        {
            // Scales by the reciprocal of the length; for a zero vector that reciprocal is
            // infinite and every component becomes NaN.
            return Multiply(value, 1.0f / value.Length());
        }

        public static Vector3 Transform(Vector3 position, Matrix m)
        {
            // Treats the point as (x, y, z, 1): each output is the dot product with a matrix
            // column plus the translation row, e.g. a matrix with identity rotation and M41 = 1
            // moves (0,0,0) to (1,0,0).
            return new Vector3(position.X * m.M11 + position.Y * m.M21 + position.Z * m.M31 + m.M41,
                               position.X * m.M12 + position.Y * m.M22 + position.Z * m.M32 + m.M42,
                               position.X * m.M13 + position.Y * m.M23 + position.Z * m.M33 + m.M43);
        }

        /// <summary>
        /// Transforms this point in place.
        /// </summary>
        public void Transform(Matrix m)
        {
            // Changes the variable it is called on; called on a copy, such as a property's return
            // value, the result is lost.
            this = Transform(this, m);
        }

        /// <summary>
        /// Rotates and scales a direction; the translation row is left out.
        /// </summary>
        public static Vector3 TransformNormal(Vector3 normal, Matrix m)
        {
            return new Vector3(normal.X * m.M11 + normal.Y * m.M21 + normal.Z * m.M31,
                               normal.X * m.M12 + normal.Y * m.M22 + normal.Z * m.M32,
                               normal.X * m.M13 + normal.Y * m.M23 + normal.Z * m.M33);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            // Exact comparison with no tolerance, so a vector with a NaN component is unequal even
            // to itself.
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        // ==== XNA boundary
        public static implicit operator Vector3(Microsoft.Xna.Framework.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static implicit operator Microsoft.Xna.Framework.Vector3(Vector3 v)
        {
            return new Microsoft.Xna.Framework.Vector3(v.X, v.Y, v.Z);
        }
    }
}
