/*
 * A sphere described by a centre point and a radius.
 */
namespace Noodles
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
    }
}
