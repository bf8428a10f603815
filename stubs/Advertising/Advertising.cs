// Stands in for the Microsoft Advertising SDK for Windows Phone 7 (XNA): AdGameComponent and
// DrawableAd in Microsoft.Advertising.Mobile.Xna, AdErrorEventArgs in Microsoft.Advertising.
// There is no ad service here: an ad is created but never receives a banner, so no ad ever shows
// and none of its events is raised.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }
}

namespace Microsoft.Advertising.Mobile.Xna
{
    public class AdGameComponent : DrawableGameComponent
    {
        public static AdGameComponent Current { get; private set; }

        private AdGameComponent(Game game) : base(game)
        {
        }

        public static void Initialize(Game game, string applicationId)
        {
            Current = new AdGameComponent(game);
        }

        public DrawableAd CreateAd(string adUnitId, Rectangle displayArea, bool autoRefreshEnabled)
        {
            return new DrawableAd();
        }
    }

    public class DrawableAd
    {
        public event EventHandler EngagedChanged;
        public event EventHandler AdRefreshed;
        public event EventHandler<Microsoft.Advertising.AdErrorEventArgs> ErrorOccurred;

        internal DrawableAd()
        {
        }

        public bool Visible { get; set; }

        // Nobody can engage with an ad that never shows.
        public bool Engaged { get; private set; }

        public void Refresh()
        {
            // No service to fetch a banner from.
        }
    }
}
