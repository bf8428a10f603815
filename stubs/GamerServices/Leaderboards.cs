// Stands in for the Xbox LIVE leaderboards of Microsoft.Xna.Framework.GamerServices (XNA 4.0):
// LeaderboardIdentity, LeaderboardKey, LeaderboardReader, LeaderboardWriter, LeaderboardEntry and
// PropertyDictionary. There is no service to read from or write to: with nobody signed in the
// game never reaches a reader or writer, and BeginRead fails as it would offline.
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum LeaderboardKey
    {
        BestScoreLifeTime
    }

    public struct LeaderboardIdentity
    {
        public string Key { get; set; }
        public int GameMode { get; set; }

        public static LeaderboardIdentity Create(LeaderboardKey key, int gameMode)
        {
            LeaderboardIdentity identity = new LeaderboardIdentity();
            identity.Key = key.ToString();
            identity.GameMode = gameMode;
            return identity;
        }
    }

    public sealed class LeaderboardReader
    {
        // Only the service could return a page of entries.
        internal LeaderboardReader(IList<LeaderboardEntry> entries)
        {
            Entries = new ReadOnlyCollection<LeaderboardEntry>(entries);
        }

        public ReadOnlyCollection<LeaderboardEntry> Entries { get; private set; }

        public static IAsyncResult BeginRead(LeaderboardIdentity leaderboardId, Gamer pivotGamer, int pageSize, AsyncCallback callback, object state)
        {
            throw new NotSupportedException(SignedInGamer.NoService);
        }

        public static LeaderboardReader EndRead(IAsyncResult result)
        {
            throw new NotSupportedException(SignedInGamer.NoService);
        }
    }

    public sealed class LeaderboardWriter
    {
        // Only a signed-in gamer has a writer.
        internal LeaderboardWriter()
        {
        }

        public LeaderboardEntry GetLeaderboard(LeaderboardIdentity leaderboardId)
        {
            throw new NotSupportedException(SignedInGamer.NoService);
        }
    }

    public sealed class LeaderboardEntry
    {
        internal LeaderboardEntry(Gamer gamer)
        {
            Gamer = gamer;
            Columns = new PropertyDictionary();
        }

        public long Rating { get; set; }
        public Gamer Gamer { get; private set; }
        public PropertyDictionary Columns { get; private set; }
    }

    // The named columns of one leaderboard entry.
    public sealed class PropertyDictionary
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        internal PropertyDictionary()
        {
        }

        public int GetValueInt32(string key)
        {
            return (int)m_values[key];
        }

        public Stream GetValueStream(string key)
        {
            object value;
            if (!m_values.TryGetValue(key, out value))
            {
                value = new MemoryStream();
                m_values[key] = value;
            }
            return (Stream)value;
        }

        public void SetValue(string key, int value)
        {
            m_values[key] = value;
        }

        public void SetValue(string key, DateTime value)
        {
            m_values[key] = value;
        }
    }
}
