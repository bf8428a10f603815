/*
 * Wraps one SoundEffectInstance with its own volume, category, and fade-in or fade-out state. Play
 * starts the instance and registers it with AudioManager. AudioManager's per-frame Update then
 * calls Update here, which steps any fade and pushes the combined volume to the instance. Stop
 * with a positive time only sets up a fade-out; the instance stops once Update has carried the
 * fade to its end, and AudioManager then drops it from its list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

using Noodles.Game;

namespace Noodles.Audio
{
    public class SoundObject
    {
        /// <summary>
        /// Set only by the two-argument constructor; AudioManager.Update disposes the instance of
        /// such a sound once it stops.
        /// </summary>
        internal bool DeleteWhenDone
        {
            get;
            private set;
        }

        internal bool IsStreaming
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Each SoundObject gets its own instance, so several objects made from one SoundEffect
        /// play independently. A new sound is in category 0 at full volume with no fade pending.
        /// </summary>
        internal SoundObject(SoundEffect sfx)
        {
            m_sfxInstance = sfx.CreateInstance();
            m_volume = 1.0f;
            m_category = 0;
            DeleteWhenDone = false;
        }
       
        internal SoundObject(SoundEffect sfx, bool delete): this(sfx)
        {
            DeleteWhenDone = delete;
        }

        internal void Dispose()
        {
            m_sfxInstance.Dispose();
        }
        
        internal void Update(Noodles.Game.GameTime gameTime)
        {
            if (m_fadeDuration > 0)
            {
                m_fadeElapsed += (int)gameTime.ElapsedGameTime();
                // Clamping keeps a late frame at the target: a 500 ms fade at 600 ms elapsed lands
                // exactly on it. The fade overwrites m_volume, so GetVolume reports the faded
                // level while it runs.
                float blend = MathHelper.Min((float)m_fadeElapsed / (float)m_fadeDuration, 1.0f);
                m_volume = MathHelper.Lerp(m_fadeFromVolume, m_fadeToVolume, blend);
                if (m_fadeElapsed >= m_fadeDuration)
                {
                    m_fadeDuration = 0;
                    // A finished fade-out stops the instance, so AudioManager drops it on its next
                    // Update. The sound gets back the volume it faded from, so a replay is heard.
                    if (m_fadeToVolume == 0.0f)
                    {
                        m_volume = m_fadeFromVolume;
                        Stop();
                    }
                }
            }
            // Applied every frame, so changes to category or master volume reach sounds that are
            // already playing; for example, 0.8 × 0.5 × 1.0 gives 0.4.
            m_sfxInstance.Volume = m_volume * AudioManager.GetVolume(m_category) * AudioManager.GetMasterVolume();
        }
        
        public float GetVolume()
        {
            return m_volume;
        }
        
        /// <summary>
        /// Clamped to 0..1. The instance hears the new value on the next Update, and a running fade
        /// overwrites it.
        /// </summary>
        public void SetVolume(float volume)
        {
            m_volume = MathHelper.Clamp(volume, 0.0f, 1.0f);
        }
        
        public void SetCategory(int category)
        {
            m_category = category;
        }
        
        public int GetCategory()
        {
            return m_category;
        }
        
        public bool IsStopped()
        {
            return (m_sfxInstance.State == SoundState.Stopped);
        }
        
        public bool IsPaused()
        {
            return (m_sfxInstance.State == SoundState.Paused);
        }

        public bool IsPlaying()
        {
            return (m_sfxInstance.State == SoundState.Playing);
        }
        
        /// <summary>
        /// A playing sound restarts from the start, a paused one is stopped so the next Play begins
        /// over, and a stopped one is left alone; it always returns true.
        /// </summary>
        public bool Rewind()
        {
            if (IsPlaying())
            {
                m_sfxInstance.Stop();
                m_sfxInstance.Play();
            }
            else if (IsPaused())
            {
                m_sfxInstance.Stop();
            }
            return true;
        }
        
        public bool Pause()
        {
            m_sfxInstance.Pause();
            return true;
        }
        
        /// <summary>
        /// A paused sound resumes where it was, keeping its loop flag and any fade; otherwise it
        /// starts unlooped with no fade.
        /// </summary>
        public bool Play()
        {
            if (m_sfxInstance.State == SoundState.Paused)
            {
                m_sfxInstance.Resume();
                return true;
            }
            return Play(false, 0);
        }

        public bool Play(bool loop)
        {
            return Play(loop, 0);
        }
        
        /// <summary>
        /// With a fade, the instance starts silent and Update raises it from 0 to the current
        /// volume over fadeUpTimeMS, so a 1000 ms fade at 250 ms elapsed plays at a quarter of the
        /// volume. Without a fade, the fade fields are still reset, so an earlier fade-out does not
        /// keep running.
        /// </summary>
        public bool Play(bool loop, int fadeUpTimeMS)
        {
            m_sfxInstance.IsLooped = loop;
            if (fadeUpTimeMS > 0)
            {
                m_sfxInstance.Volume = 0.0f;
            }
            else
            {
                m_sfxInstance.Volume = m_volume;
            }
            m_fadeFromVolume = 0.0f;
            m_fadeToVolume = m_volume;
            m_fadeDuration = fadeUpTimeMS;
            m_fadeElapsed = 0;
            m_sfxInstance.Play();
            // Keeps AudioManager.Update driving fades and volume until the instance reports
            // Stopped. A sound already in the list is not added again.
            if (!AudioManager.m_soundList.Contains(this))
                AudioManager.m_soundList.Add(this);
            return true;
        }

        public bool Stop()
        {
            return Stop(0);
        }
        
        /// <summary>
        /// Saves the current volume as the fade start so that Update can restore it when the
        /// fade-out ends. A time of zero or less stops at once, and Update then runs no fade
        /// because the duration is not positive.
        /// </summary>
        public bool Stop(int fadeDownTimeMS)
        {
            m_fadeDuration = fadeDownTimeMS;
            m_fadeElapsed = 0;
            m_fadeFromVolume = m_volume;
            m_fadeToVolume = 0.0f;
            if (m_fadeDuration <= 0)
            {
                m_sfxInstance.Stop();
            }
            return true;
        }
        
        public void SetPitch(float val)
        {
            m_sfxInstance.Pitch = val;
        }

        private SoundEffectInstance m_sfxInstance;
        private float m_volume;
        private int m_category;

        /// <summary>
        /// Fade length and progress in the units of gameTime.ElapsedGameTime(); a duration of 0
        /// means no fade is running.
        /// </summary>
        private int  m_fadeDuration; 
        private int  m_fadeElapsed;
        private float  m_fadeToVolume;
        private float  m_fadeFromVolume;
    }
}
