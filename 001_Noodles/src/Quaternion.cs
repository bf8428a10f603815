using XnaQuaternion = Microsoft.Xna.Framework.Quaternion;

namespace Noodles
{
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion CreateIdentity()
        {
            return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
        }

        /// <summary>
        /// Both inputs are read before result is written, so result may be one of them.
        /// </summary>
        public static void Slerp(out Quaternion result, Quaternion a, Quaternion b, float t)
        {
            result = XnaQuaternion.Slerp(a, b, t);
        }

        /// <summary>
        /// The rotation matrix, laid out as XNA's Matrix.CreateFromQuaternion.
        /// </summary>
        public void QuaternionToMatrix(out Matrix m)
        {
            m = Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(this);
        }

        // ==== XNA boundary
        public static implicit operator Quaternion(XnaQuaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static implicit operator XnaQuaternion(Quaternion q)
        {
            return new XnaQuaternion(q.X, q.Y, q.Z, q.W);
        }
    }
}
