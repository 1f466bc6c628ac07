// Stand-in for the game engine (UnityEngine): Application and its enums, written from the game's callers.
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXWebPlayer = 3, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7,
        IPhonePlayer = 8, Android = 11, WP8Player = 20
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        internal static string s_DataPath = "";

        // The platform the game is built for; its Java classes answer through their stand-ins (AndroidJavaObject).
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string persistentDataPath { get { return s_DataPath; } }
        public static SystemLanguage systemLanguage { get { return StandIn.EngineHost.SystemLanguage; } }

        // The services answer on this machine, so a network interface that is up (loopback included) is enough.
        public static NetworkReachability internetReachability
        {
            get
            {
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
                return up ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        public static void Quit() { StandIn.EngineHost.s_QuitRequested = true; }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
