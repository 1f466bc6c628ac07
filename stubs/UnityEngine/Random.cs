// Stand-in for the game engine (UnityEngine): Random, written from the game's callers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        internal static void Reset() { s_Rng = new System.Random(); }

        // int: max exclusive (min when max <= min); float: both ends inclusive
        public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static float value { get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); } }
    }
}
