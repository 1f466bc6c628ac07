// Stand-in for the game engine (UnityEngine): Time, written from the game's callers.
namespace UnityEngine
{
    // Advanced by the host loop (StandIn.EngineHost), one fixed step a frame.
    public static class Time
    {
        internal static float s_Time, s_Realtime, s_TimeScale = 1f;
        internal static int s_Frame;

        internal static void Reset() { s_Time = s_Realtime = 0f; s_TimeScale = 1f; s_Frame = 0; }
        internal static void Advance()
        {
            s_Time += deltaTime;
            s_Realtime += unscaledDeltaTime;
            s_Frame++;
        }

        public static float time { get { return s_Time; } }
        public static float timeSinceLevelLoad { get { return s_Time; } }   // one scene, loaded at start
        public static float deltaTime { get { return StandIn.EngineHost.FrameStep * s_TimeScale; } }
        public static float unscaledDeltaTime { get { return StandIn.EngineHost.FrameStep; } }
        public static float realtimeSinceStartup { get { return s_Realtime; } }
        public static int frameCount { get { return s_Frame; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }
    }
}
