namespace Noodles.Game
{
    /// <summary>
    /// Wraps the XNA game time of the current frame. Times are whole milliseconds; a new instance
    /// reports 0.
    /// </summary>
    public class GameTime
    {
        internal float m_fps = 0.0f;

        public Microsoft.Xna.Framework.GameTime XnaGameTime { get; private set; }

        public GameTime()
        {
            XnaGameTime = new Microsoft.Xna.Framework.GameTime();
        }

        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            XnaGameTime = gameTime;
        }

        public long ElapsedGameTime()
        {
            return (long)XnaGameTime.ElapsedGameTime.TotalMilliseconds;
        }

        public long TotalGameTime()
        {
            return (long)XnaGameTime.TotalGameTime.TotalMilliseconds;
        }

        public float FPS()
        {
            return m_fps;
        }
    }
}
