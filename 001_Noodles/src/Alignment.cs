namespace Noodles
{
    /// <summary>
    /// Anchor flags of a menu item, read from the menu data as a number, so the values are the
    /// menu tool's: HCENTER 1, VCENTER 2, LEFT 4, RIGHT 8, TOP 16, BOTTOM 32, BASELINE 64.
    /// </summary>
    [System.Flags]
    public enum Alignment
    {
        HCENTER = 1,
        VCENTER = 2,
        LEFT = 4,
        RIGHT = 8,
        TOP = 16,
        BOTTOM = 32,
        BASELINE = 64
    }
}
