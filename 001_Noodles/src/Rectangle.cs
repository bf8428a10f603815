namespace Noodles
{
    public struct Rectangle
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public Rectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The overlap of the two; an empty overlap has Width and Height 0.
        /// </summary>
        public static Rectangle Intersect(Rectangle a, Rectangle b)
        {
            float left = System.Math.Max(a.X, b.X);
            float top = System.Math.Max(a.Y, b.Y);
            float right = System.Math.Min(a.X + a.Width, b.X + b.Width);
            float bottom = System.Math.Min(a.Y + a.Height, b.Y + b.Height);
            if (right <= left || bottom <= top)
                return new Rectangle(left, top, 0, 0);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// True when the other rectangle overlaps this one.
        /// </summary>
        public bool RectInRect(Rectangle other)
        {
            return other.X < X + Width && X < other.X + other.Width
                && other.Y < Y + Height && Y < other.Y + other.Height;
        }
    }
}
