// Stands in for Microsoft.Phone.Shell (Windows Phone 7): PhoneApplicationService, the app's
// lifecycle on the phone, with StartupMode, IdleDetectionMode and the Activated/Deactivated event
// arguments. A desktop program is always started afresh and is never tombstoned, so it reports
// Launch and never raises Activated; the start raises Deactivated when the game's window is left,
// as the phone does when the player leaves the app. The idle setting is only kept.
using System;

namespace Microsoft.Phone.Shell
{
    public enum StartupMode
    {
        Launch,
        Activate
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private static PhoneApplicationService m_current = new PhoneApplicationService();

        public static PhoneApplicationService Current
        {
            get { return m_current; }
        }

        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public StartupMode StartupMode
        {
            get { return StartupMode.Launch; }
        }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public void Deactivate()
        {
            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }
    }
}
