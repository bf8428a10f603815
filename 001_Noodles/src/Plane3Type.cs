/*
 * Which side of a plane something lies on, or whether it lies in it.
 */
namespace Noodles
{
    public enum Plane3Type
    {
        Front,
        Back,
        Coplanar
    }
}
