// Stands in for Microsoft.Devices.VibrateController and Microsoft.Devices.Sensors.Accelerometer
// (Windows Phone 7): the phone's vibration motor and tilt sensor. A desktop has neither: Start
// does not vibrate, and the accelerometer never reports a reading.
using System;

namespace Microsoft.Devices
{
    public sealed class VibrateController
    {
        private static VibrateController m_default = new VibrateController();

        public static VibrateController Default
        {
            get { return m_default; }
        }

        public void Start(TimeSpan duration)
        {
        }
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
    }

    public sealed class Accelerometer
    {
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
