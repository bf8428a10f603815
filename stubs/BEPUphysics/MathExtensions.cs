// Stands in for BEPUphysics v1 MathExtensions (Matrix3X3, AffineTransform) over XNA maths.
using Microsoft.Xna.Framework;

namespace BEPUphysics.MathExtensions
{
	/// <summary>
	/// 3x3 matrix in XNA's row-vector layout: rows are the rotated X, Y and Z axes.
	/// </summary>
	public struct Matrix3X3
	{
		public float M11, M12, M13;
		public float M21, M22, M23;
		public float M31, M32, M33;

		public Vector3 Up
		{
			get { return new Vector3(M21, M22, M23); }
		}

		public static void CreateFromQuaternion(ref Quaternion quaternion, out Matrix3X3 result)
		{
			result = FromMatrix(Matrix.CreateFromQuaternion(quaternion));
		}

		internal static Matrix3X3 FromMatrix(Matrix m)
		{
			return new Matrix3X3
			{
				M11 = m.M11, M12 = m.M12, M13 = m.M13,
				M21 = m.M21, M22 = m.M22, M23 = m.M23,
				M31 = m.M31, M32 = m.M32, M33 = m.M33
			};
		}

		internal Matrix ToMatrix()
		{
			return new Matrix(M11, M12, M13, 0, M21, M22, M23, 0, M31, M32, M33, 0, 0, 0, 0, 1);
		}
	}

	/// <summary>
	/// A linear transform followed by a translation.
	/// </summary>
	public struct AffineTransform
	{
		public Vector3 Translation;
		internal Matrix3X3 LinearTransform;

		public AffineTransform(Vector3 translation)
		{
			LinearTransform = Matrix3X3.FromMatrix(Microsoft.Xna.Framework.Matrix.Identity);
			Translation = translation;
		}

		public AffineTransform(Quaternion orientation, Vector3 translation)
		{
			Matrix3X3.CreateFromQuaternion(ref orientation, out LinearTransform);
			Translation = translation;
		}

		public Matrix Matrix
		{
			get
			{
				Matrix m = LinearTransform.ToMatrix();
				m.Translation = Translation;
				return m;
			}
		}
	}
}
