/*
 * Creates one touch, one gamepad, one accelerometer and one gyroscope device in Initialize, and
 * steps all of them each frame in Update. Initialize must run before Update or the getters, which
 * otherwise find null. The getters hand out the same device objects every time, so callers see the
 * state from the latest Update.
 */
namespace Noodles.Input
{
    /// <summary>
    /// Owns the input devices. Update runs from NoodlesGame.Update, before the menus and games
    /// read the touch state.
    /// </summary>
    public static class InputManager
    {
        private static TouchDevice m_touch;
        private static GamePadDevice m_gamePad;
        private static AccelerometerDevice m_accelerometer;
        private static GyroscopeDevice m_gyroscope;
        private static InputDevice[] m_devices;

        public static void Initialize(Noodles.Game.NoodlesGame game)
        {
            m_touch = new TouchDevice();
            m_gamePad = new GamePadDevice(0);
            m_accelerometer = new AccelerometerDevice();
            m_gyroscope = new GyroscopeDevice();
            // Update walks this array, so the devices update in this order: touch, gamepad,
            // accelerometer, gyroscope.
            m_devices = new InputDevice[] { m_touch, m_gamePad, m_accelerometer, m_gyroscope };
            for (int i = 0; i < m_devices.Length; i++)
            {
                m_devices[i].Initialize();
            }
        }

        public static void Update(Noodles.Game.GameTime gameTime)
        {
            for (int i = 0; i < m_devices.Length; i++)
            {
                m_devices[i].Update(gameTime);
            }
        }

        public static TouchDevice GetTouchInput()
        {
            return m_touch;
        }

        public static GamePadDevice GetGamePad()
        {
            return m_gamePad;
        }
    }
}
