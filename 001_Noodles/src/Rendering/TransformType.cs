namespace Noodles.Rendering
{
    /// <summary>
    /// Sprite transforms, numbered as the packed image data stores a frame's rotation (flag & 7).
    /// Rotations are clockwise.
    /// </summary>
    public enum TransformType
    {
        None = 0,
        MirrorRot180 = 1,
        Mirror = 2,
        Rot180 = 3,
        MirrorRot270 = 4,
        Rot90 = 5,
        Rot270 = 6,
        MirrorRot90 = 7
    }
}
