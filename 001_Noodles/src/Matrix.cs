/*
 * A 4x4 matrix value type with the same sixteen fields as XNA's matrix. Two implicit conversions
 * turn it into XNA's matrix and back, so every factory and operation hands its work to XNA. The
 * instance methods overwrite the struct with their result, so they only change a variable, not a
 * copy taken earlier.
 */
using XnaMatrix = Microsoft.Xna.Framework.Matrix;

namespace Noodles
{
    /// <summary>
    /// Row-major and row-vector, as XNA's: a point transforms as v * M, the translation sits in
    /// M41..M43, and Multiply(a, b) applies a first, then b.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix CreateIdentity()
        {
            return XnaMatrix.Identity;
        }

        public static Matrix CreateTranslate(float x, float y, float z)
        {
            return XnaMatrix.CreateTranslation(x, y, z);
        }

        /// <summary>
        /// Scale, then rotation (Z, then X, then Y: roll, pitch, yaw in radians), then translation.
        /// </summary>
        public static Matrix CreateMatrix(Vector3 rotation, Vector3 scale, Vector3 translation)
        {
            // With row vectors the leftmost factor acts first, so a point is scaled about the
            // origin before it is rotated, and it is moved last.
            return XnaMatrix.CreateScale(scale)
                 * XnaMatrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z)
                 * XnaMatrix.CreateTranslation(translation);
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return XnaMatrix.CreateLookAt(cameraPosition, cameraTarget, cameraUpVector);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return XnaMatrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        public static Matrix CreateOrthographic(float left, float right, float top, float bottom, float zNearPlane, float zFarPlane)
        {
            // XNA's off-centre call takes bottom before top, so the arguments are reordered here.
            // Top 0 with bottom 480 maps y 0 to the top of clip space, which gives y-down screen
            // coordinates.
            return XnaMatrix.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane);
        }

        public static Matrix Multiply(Matrix a, Matrix b)
        {
            return XnaMatrix.Multiply(a, b);
        }

        /// <summary>
        /// this = this * m.
        /// </summary>
        public void Multiply(Matrix m)
        {
            // This matrix comes first, so its transform is applied before m's.
            this = Multiply(this, m);
        }

        public void Invert()
        {
            this = XnaMatrix.Invert(this);
        }

        /// <summary>
        /// Sets this to the identity.
        /// </summary>
        public void Reset()
        {
            this = CreateIdentity();
        }

        // ==== XNA boundary
        public XnaMatrix GetXnaMatrix()
        {
            // The implicit conversion to XNA's matrix makes this return a new XNA value.
            return this;
        }

        public void SetXnaMatrix(XnaMatrix m)
        {
            this = m;
        }

        public static implicit operator Matrix(XnaMatrix m)
        {
            // Copies field by field, so each Create* result from XNA comes back unchanged.
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
            };
        }

        public static implicit operator XnaMatrix(Matrix m)
        {
            return new XnaMatrix(m.M11, m.M12, m.M13, m.M14,
                                 m.M21, m.M22, m.M23, m.M24,
                                 m.M31, m.M32, m.M33, m.M34,
                                 m.M41, m.M42, m.M43, m.M44);
        }
    }
}
