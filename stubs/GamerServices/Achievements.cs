// Stands in for Microsoft.Xna.Framework.GamerServices Achievement and AchievementCollection
// (XNA 4.0): a title's Xbox LIVE achievements as the service lists them for a signed-in gamer.
// With nobody signed in no list is ever fetched; the game keeps its awards in its own settings.
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class Achievement
    {
        // Only the service could list an achievement.
        internal Achievement()
        {
        }

        public string Key { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public int GamerScore { get; internal set; }
        public bool IsEarned { get; internal set; }

        public Stream GetPicture()
        {
            throw new NotSupportedException(SignedInGamer.NoService);
        }
    }

    public sealed class AchievementCollection : ReadOnlyCollection<Achievement>
    {
        internal AchievementCollection(IList<Achievement> achievements) : base(achievements)
        {
        }

        // The achievement with that key, or null.
        public Achievement this[string key]
        {
            get
            {
                foreach (Achievement achievement in this)
                {
                    if (achievement.Key == key)
                    {
                        return achievement;
                    }
                }
                return null;
            }
        }
    }
}
