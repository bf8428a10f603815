/*
 * Describes a named sound with volume and pitch, whose equality depends only on its name.
 */
using System;

namespace ShuffleBowling.Game
{
    public struct SoundEvent
    {
        public string Name;
        public float Volume;
        public float Pitch;

        public override bool Equals(object obj)
        {
            // Volume and pitch are ignored, so same-named events compare equal.
            return (obj is SoundEvent) && ((SoundEvent)obj).Name.Equals(Name);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
