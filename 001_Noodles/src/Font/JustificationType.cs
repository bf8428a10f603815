/*
 * Horizontal text alignment: left, centred or right.
 */
namespace Noodles.Font
{
    public enum JustificationType
    {
        Left,
        Center,
        Right
    }
}
