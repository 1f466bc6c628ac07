// Stand-in for the Adjust attribution SDK's Adjust component (com.adjust.sdk): starts from the scene and keeps the events it is given.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust : MonoBehaviour
    {
        // Set on the component in the first scene; environment is an AdjustEnvironment name.
        public string appToken;
        public string environment = "Sandbox";
        public bool startManually;

        public static bool adjustSetup { get; private set; }
        public static bool adjustDisabled;
        public static string adjustEnv { get; private set; }
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

        private void Awake()
        {
            if (!startManually)
                start(new AdjustConfig(appToken, environment));
        }

        public static void start(AdjustConfig adjustConfig)
        {
            adjustEnv = adjustConfig.Environment;
            adjustSetup = true;
            StandIn.StandInLog.Say("adjust", "started (" + adjustEnv + ")");
        }

        // Kept only once started and while not disabled, as the service would count them.
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (!adjustSetup || adjustDisabled)
                return;
            TrackedEvents.Add(adjustEvent);
            List<string> aParams = new List<string>();
            foreach (KeyValuePair<string, string> kv in adjustEvent.CallbackParameters)
                aParams.Add(kv.Key + "=" + kv.Value);
            StandIn.StandInLog.Say("adjust", "event " + adjustEvent.EventToken + (aParams.Count > 0 ? " (" + string.Join(", ", aParams) + ")" : ""));
        }

        // The game's named events, sent with their values as callback parameters.
        public static void ZGtrackEvent(string sEventName, Dictionary<string, string> oParams)
        {
            AdjustEvent oEvent = new AdjustEvent(sEventName);
            if (oParams != null)
                foreach (KeyValuePair<string, string> kv in oParams)
                    oEvent.addCallbackParameter(kv.Key, kv.Value);
            trackEvent(oEvent);
        }
    }
}
