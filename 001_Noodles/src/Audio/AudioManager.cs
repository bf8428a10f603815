/*
 * Tracks every playing SoundObject in one static list and scales each one by a per-category volume
 * and a master volume, both clamped to 0..1. Initialize must run first, since it creates the
 * cache, the list and one category at full volume. Sounds come either from a SoundEffect cache
 * keyed by name or from a file stream, and SoundObject.Play adds them to m_soundList. Update,
 * called each frame, lets each listed sound step its fade and volume, then drops the ones that
 * have stopped and disposes those created with deleteWhenDone.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Noodles.Game;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace Noodles.Audio
{
    public class AudioManager
    {
        internal static bool Initialize(System.IServiceProvider serviceProvider)
        {
            m_loadedSounds = new Dictionary<string,SoundEffect>();
            m_soundList = new List<SoundObject>();
            m_masterVolume = 1.0f;
            categoryList = new List<float>();
            // Every sound starts in category 0, so at least one slot must exist before
            // SoundObject.Update calls GetVolume.
            SetNumberOfCategories(1);
            return true;
        }

        public static int NumSoundsPlaying()
        {
            return m_soundList.Count;
        }

        /// <summary>
        /// Grows by appending 1.0 slots or shrinks from the end, so existing categories keep their
        /// volumes; going from 2 to 4 adds two slots at full volume.
        /// </summary>
        public static void SetNumberOfCategories(int numCategories)
        {
            while (categoryList.Count < numCategories)
            {
                categoryList.Add(1.0f);
            }
            while (categoryList.Count > numCategories)
            {
                categoryList.RemoveAt(categoryList.Count - 1);
            }
            categoryList.Capacity = numCategories;

        }

        /// <summary>
        /// Walks backwards so that RemoveAt cannot shift an unvisited entry into the current index.
        /// Returns true if at least one stopped sound left the list this frame.
        /// </summary>
        public static bool Update(Noodles.Game.GameTime gameTime)
        {
            bool soundRemoved = false;
            for (int i = m_soundList.Count-1; i >= 0; i--)
            {
                SoundObject so = m_soundList[i];
                so.Update(gameTime);
                if (so.IsStopped())
                {
                    // Only sounds made with deleteWhenDone release their instance here. Other
                    // sounds stay usable, and playing one again adds it back to the list.
                    if (so.DeleteWhenDone)
                        so.Dispose();
                    m_soundList.RemoveAt(i);
                    soundRemoved = true;
                }
            }
            return soundRemoved;
        }

        public static bool PauseStreamingSounds()
        {
            return false;
        }

        public static bool ResumeStreamingSounds()
        {
            return false;
        }
        
        /// <summary>
        /// Stop with no fade halts the instance at once, but the sound leaves the list only on the
        /// next Update, so indices stay valid inside this loop.
        /// </summary>
        public static void StopCategorySounds(int category)
        {
            for (int i = 0; i < m_soundList.Count; i++)
            {
                SoundObject so = m_soundList[i];
                if (so.GetCategory() == category)
                    so.Stop();
            }
        }

        /// <summary>
        /// Returns true if any sound in the category was told to pause, whatever state it was in.
        /// </summary>
        public static bool PauseCategorySounds(int category)
        {
            bool retVal = false;
            for (int i = 0; i < m_soundList.Count; i++)
            {
                SoundObject so = m_soundList[i];
                if (so.GetCategory() == category)
                {
                    so.Pause();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Only paused sounds are resumed, because SoundObject.Play on a stopped sound would start
        /// it again from the beginning.
        /// </summary>
        public static bool ResumeCategorySounds(int category)
        {
            bool retVal = false;
            for (int i = 0; i < m_soundList.Count; i++)
            {
                SoundObject so = m_soundList[i];
                if ((so.GetCategory() == category) && (so.IsPaused()))
                {
                    so.Play();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when the asset was newly loaded and cached; an asset already in the
        /// cache, or a load that throws, gives false.
        /// </summary>
        public static bool Load(string assetName)
        {
            try
            {
                if (!m_loadedSounds.ContainsKey(assetName))
                {
                    SoundEffect sfx = ContentManager.Load<SoundEffect>(assetName);
                    m_loadedSounds.Add(assetName, sfx);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Drops the cached entry, then unloads the asset through ContentManager; SoundObjects
        /// built from it are not tracked here.
        /// </summary>
        public static void Unload(string assetName)
        {
            m_loadedSounds.Remove(assetName);
            ContentManager.Unload(assetName);
        }

        /// <summary>
        /// An asset not in the cache is loaded for this call but not added to it. The returned
        /// sound stays silent and untracked until Play.
        /// </summary>
        public static SoundObject CreateSoundObject(string assetName, int category)
        {
            SoundEffect sfx;
            if (!m_loadedSounds.TryGetValue(assetName, out sfx))
            {
                sfx = ContentManager.Load<SoundEffect>(assetName);
            }
            SoundObject so = new SoundObject(sfx);
            so.SetCategory(category);
            return so;
        }

        /// <summary>
        /// Reads the whole file into a SoundEffect through TitleContainer and closes the stream
        /// straight away, so the file is not held open while the sound plays.
        /// </summary>
        public static SoundObject CreateSoundObjectStreaming(string filename, bool deleteWhenDone, int category)
        {
            SoundEffect sfx;
            using (Stream titleStream = TitleContainer.OpenStream(filename))
            {
                sfx = SoundEffect.FromStream(titleStream);
            }
            SoundObject so = new SoundObject(sfx, deleteWhenDone);
            so.SetCategory(category);
            return so;
        }

        /// <summary>
        /// Values out of range are clamped, so 1.5 becomes 1.0; a category index with no slot
        /// throws from the list indexer.
        /// </summary>
        public static void SetVolume(int category, float volume)
        {
            categoryList[category] = MathHelper.Clamp(volume, 0.0f, 1.0f);
        }

        public static float GetVolume(int category)
        {
            return categoryList[category];
        }

        public static void SetMasterVolume(float volume)
        {
            m_masterVolume = MathHelper.Clamp(volume, 0.0f, 1.0f);
        }

        public static float GetMasterVolume()
        {
            return m_masterVolume;
        }

        /// <summary>
        /// MediaPlayer.GameHasControl is false while the player's own music is playing, so this
        /// returns true then.
        /// </summary>
        public static bool IsSystemMusicPlaying()
        {
            return !MediaPlayer.GameHasControl;
        }

        internal static void OnActivated()
        {

        }

        internal static void OnDeactivated()
        {

        }

        public static void Uninitialize()
        {
        }

        public static bool Initialize(int maxAudioRate)
        {
            return true;
        }

        /// <summary>
        /// Cache keyed by asset name, filled only by Load.
        /// </summary>
        static Dictionary<string, SoundEffect> m_loadedSounds;
        /// <summary>
        /// Internal so that SoundObject.Play can add itself; it holds only sounds that were played
        /// and have not yet been seen stopped.
        /// </summary>
        static internal List<SoundObject> m_soundList;
        static float m_masterVolume;
        static private List<float> categoryList;
    }

}
