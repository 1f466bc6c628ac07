// Stand-in for the game engine (UnityEngine): Screen and SleepTimeout, written from the game's callers.
namespace UnityEngine
{
    public static class Screen
    {
        internal static int s_SleepTimeout = SleepTimeout.SystemSetting;

        public static int width { get { return StandIn.EngineHost.ScreenWidth; } }
        public static int height { get { return StandIn.EngineHost.ScreenHeight; } }
        public static float dpi { get { return 0f; } }      // no physical screen: unknown, as the engine reports it
        public static int sleepTimeout { get { return s_SleepTimeout; } set { s_SleepTimeout = value; } }
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate)
        {
            StandIn.EngineHost.ScreenWidth = w;
            StandIn.EngineHost.ScreenHeight = h;
        }
    }

    public static class SleepTimeout
    {
        public const int SystemSetting = -2;
    }
}
