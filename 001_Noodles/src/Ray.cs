namespace Noodles
{
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Distance along the ray to the box (0 when the ray starts inside it), or -1 on a miss.
        /// </summary>
        public float Intersects(BoundingBox box)
        {
            float? d = new Microsoft.Xna.Framework.Ray(Position, Direction).Intersects(
                new Microsoft.Xna.Framework.BoundingBox(box.Min, box.Max));
            return d.HasValue ? d.Value : -1.0f;
        }
    }
}
