/*
 * Gyroscope device that reports no hardware. IsConnected is false, Update, Start, Stop and
 * SetOrigin do nothing, and every angle getter returns zero.
 */
using NoodlesGame = Noodles.Game;

namespace Noodles.Input
{
    // On this platfrom, it's a dummy class because it doesn't have a
    // gyroscope
    public class GyroscopeDevice : InputDevice
    {
        public GyroscopeDevice()
        {
            
        }

        public override void Initialize()
        {

        }

        public override bool IsConnected()
        {
            return false;
        }

        public override void Update(NoodlesGame.GameTime gameTime)
        {
            
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void SetOrigin()
        {
            // position is always zero
        }

        /// <summary>
        /// Angles stay zero for the life of the object, since no method here changes any state.
        /// </summary>
        public float GetPitch()
        {
            return 0.0f;
        }

        public float GetYaw()
        {
            return 0.0f;
        }

        public float GetRoll()
        {
            return 0.0f;
        }

        public Vector3 GetPitchYawRoll()
        {
            return new Vector3(0, 0, 0);
        }
    }
}
