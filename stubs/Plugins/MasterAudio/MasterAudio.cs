// Stand-in for DarkTonic's MasterAudio: keeps which sound groups play, their volumes and the mute state (no sound is made).
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        // Sound group name -> volume it plays at (0..1).
        public static readonly Dictionary<string, float> PlayingSounds = new Dictionary<string, float>();
        public static readonly List<string> PlayedSounds = new List<string>();
        public static float MasterVolumeLevel = 1f;
        public static float PlaylistMasterVolume = 1f;
        public static bool MixerMuted { get; private set; }

        // Returns whether the sound is heard: a muted mixer plays it silently.
        public static bool PlaySound(string sType, float volumePercentage = 1f)
        {
            PlayingSounds[sType] = volumePercentage * MasterVolumeLevel;
            PlayedSounds.Add(sType);
            return !MixerMuted;
        }

        public static void StopAllOfSound(string sType)
        {
            PlayingSounds.Remove(sType);
        }

        public static bool IsSoundGroupPlaying(string sType)
        {
            return PlayingSounds.ContainsKey(sType);
        }

        public static void MuteEverything()
        {
            MixerMuted = true;
        }

        public static void UnmuteEverything()
        {
            MixerMuted = false;
        }
    }
}
