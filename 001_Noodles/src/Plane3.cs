/*
 * Plane stored as Normal and Distance, where a point's signed distance is dot(Normal, point) +
 * Distance.
 */
using System;

namespace Noodles
{
    public class Plane3
    {
        public Vector3 Normal;
        public float Distance;

        public Plane3(Vector3 vector, float distance)
        {
            Normal = new Vector3(vector);
            Distance = distance;
        }


        public Plane3(float x, float y, float z, float distance)
        {
            Normal = new Vector3();
            Normal.X = x;
            Normal.Y = y;
            Normal.Z = z;
            Distance = distance;
        }

        /// <summary>
        /// Divides the normal and distance by the normal's length so signed distances come out in
        /// world units. A zero normal turns the normal components into NaN.
        /// </summary>
        public void Normalize()
        {
            float invLength = 1.0f / (float)System.Math.Sqrt(Normal.X * Normal.X
                                         + Normal.Y * Normal.Y
                                         + Normal.Z * Normal.Z);
            Normal.X *= invLength;
            Normal.Y *= invLength;
            Normal.Z *= invLength;

            Distance *= invLength;


        }
        public Plane3Type Classify(Vector3 vector)
        {
            float distance = vector.X * Normal.X
                            + vector.Y * Normal.Y
                            + vector.Z * Normal.Z
                            + Distance;
            // A small tolerance band counts as Coplanar. With Normal (0,1,0) and Distance -5, the
            // point (0,7,0) gives 2 and is Front, while (0,5,0) gives 0 and is Coplanar.
            if (distance > 1.1920929e-07f) return Plane3Type.Front;
            if (distance < -1.1920929e-07f) return Plane3Type.Back;
            return Plane3Type.Coplanar;
        }

        public Plane3Type ClassifyFrontOrBack(Vector3 vector)
        {
            float distance = vector.X * Normal.X
                            + vector.Y * Normal.Y
                            + vector.Z * Normal.Z
                            + Distance;
            // There is no coplanar result here: a point exactly on the plane counts as Front.
            if (distance >= 0) return Plane3Type.Front;
            return Plane3Type.Back;
        }
    }
}
