// Stand-in for the Adjust SDK's AdjustEvent: an event token with its callback parameters.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public string EventToken { get; private set; }
        public readonly Dictionary<string, string> CallbackParameters = new Dictionary<string, string>();

        public void addCallbackParameter(string key, string value)
        {
            CallbackParameters[key] = value;
        }
    }
}
