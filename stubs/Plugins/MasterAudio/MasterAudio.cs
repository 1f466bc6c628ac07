// Stand-in for DarkTonic's MasterAudio: keeps which sound groups play, their volumes and which are paused (no sound is made).
using System.Collections.Generic;
using StandIn;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        // Sound group name -> volume it plays at (0..1).
        public static readonly Dictionary<string, float> PlayingSounds = new Dictionary<string, float>();
        public static readonly List<string> PlayedSounds = new List<string>();
        private static float ms_fMasterVolume = 1f;
        private static float ms_fPlaylistVolume = 1f;
        // Sound groups paused in place: they stay listed as playing and go on when unpaused.
        public static readonly HashSet<string> PausedSounds = new HashSet<string>();

        public static float MasterVolumeLevel
        {
            get { return ms_fMasterVolume; }
            set { ms_fMasterVolume = value; StandInLog.Say("audio", "master volume " + Percent(value) + (value == 0f ? " (muted)" : "")); }
        }

        public static float PlaylistMasterVolume
        {
            get { return ms_fPlaylistVolume; }
            set { ms_fPlaylistVolume = value; StandInLog.Say("audio", "music volume " + Percent(value) + (value == 0f ? " (muted)" : "")); }
        }

        public static void PlaySound(string sType, float volumePercentage = 1f)
        {
            PlayingSounds[sType] = volumePercentage * MasterVolumeLevel;
            PausedSounds.Remove(sType);
            PlayedSounds.Add(sType);
            StandInLog.Say("audio", sType + " playing at " + Percent(volumePercentage));
        }

        public static void StopAllOfSound(string sType)
        {
            PausedSounds.Remove(sType);
            if (PlayingSounds.Remove(sType))
                StandInLog.Say("audio", sType + " stopped");
        }

        public static bool IsSoundGroupPlaying(string sType)
        {
            return PlayingSounds.ContainsKey(sType);
        }

        // Pauses what plays now; a sound played afterwards plays.
        public static void PauseEverything()
        {
            PausedSounds.UnionWith(PlayingSounds.Keys);
            StandInLog.Say("audio", "paused" + Listed(PausedSounds));
        }

        public static void UnpauseEverything()
        {
            StandInLog.Say("audio", "unpaused" + Listed(PausedSounds));
            PausedSounds.Clear();
        }

        // " (a, b, c, d, ...)": the first few names, or nothing.
        private static string Listed(ICollection<string> aNames)
        {
            List<string> aList = new List<string>(aNames);
            return aList.Count == 0 ? "" : " (" + string.Join(", ", aList.GetRange(0, System.Math.Min(4, aList.Count))) + (aList.Count > 4 ? ", ..." : "") + ")";
        }

        private static string Percent(float fLevel)
        {
            return (int)System.Math.Round(fLevel * 100f) + "%";
        }
    }
}
