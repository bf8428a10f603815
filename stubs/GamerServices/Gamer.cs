// Stands in for Microsoft.Xna.Framework.GamerServices Gamer, SignedInGamer,
// SignedInGamerCollection and SignedInEventArgs (XNA 4.0): the Xbox LIVE profiles signed in on
// the phone. Nobody can sign in here, so SignedInGamers stays empty and SignedIn is never raised.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static SignedInGamerCollection m_signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        public static SignedInGamerCollection SignedInGamers
        {
            get { return m_signedInGamers; }
        }

        public string Gamertag { get; internal set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal const string NoService = "There is no Xbox LIVE service on this machine.";

        public static event EventHandler<SignedInEventArgs> SignedIn;

        // Only the service could create a signed-in gamer.
        internal SignedInGamer()
        {
        }

        public PlayerIndex PlayerIndex { get; internal set; }

        public LeaderboardWriter LeaderboardWriter
        {
            get { throw new NotSupportedException(NoService); }
        }

        public IAsyncResult BeginGetAchievements(AsyncCallback callback, object state)
        {
            throw new NotSupportedException(NoService);
        }

        public AchievementCollection EndGetAchievements(IAsyncResult result)
        {
            throw new NotSupportedException(NoService);
        }

        public IAsyncResult BeginAwardAchievement(string achievementKey, AsyncCallback callback, object state)
        {
            throw new NotSupportedException(NoService);
        }

        public void EndAwardAchievement(IAsyncResult result)
        {
            throw new NotSupportedException(NoService);
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers)
        {
        }

        // The gamer signed in on that controller, or null.
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
    }
}
