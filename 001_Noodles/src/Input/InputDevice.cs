namespace Noodles.Input
{
    /// <summary>
    /// Base of every device the InputManager owns. Update is called once per frame.
    /// </summary>
    public abstract class InputDevice
    {
        public abstract void Initialize();

        public abstract bool IsConnected();

        public abstract void Update(Noodles.Game.GameTime gameTime);
    }
}
