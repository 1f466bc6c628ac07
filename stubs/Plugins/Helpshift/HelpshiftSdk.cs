// Stand-in for the Helpshift customer-support SDK: FAQ and conversation sessions, breadcrumbs, metadata, the unread count; callbacks by message to the game's object.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk ms_oInstance;

        // The object the SDK's configuration names for its callbacks.
        public string CallbackObjectName = "zHelpshift";
        // Replies from support not yet read, as the service would count them.
        public int UnreadCount;

        public bool Installed { get; private set; }
        public bool SessionDelegatesRegistered { get; private set; }
        public string UserIdentifier { get; private set; }
        public string RateAppUrl { get; private set; }
        public readonly List<string> Breadcrumbs = new List<string>();
        public readonly List<string> Sessions = new List<string>();
        public Dictionary<string, object> MetaData { get; private set; }

        public static HelpshiftSdk getInstance()
        {
            if (ms_oInstance == null)
                ms_oInstance = new HelpshiftSdk();
            return ms_oInstance;
        }

        public void registerSessionDelegates()
        {
            SessionDelegatesRegistered = true;
        }

        public void install()
        {
            Installed = true;
        }

        public void setUserIdentifier(string userIdentifier)
        {
            UserIdentifier = userIdentifier;
        }

        public void leaveBreadCrumb(string breadCrumb)
        {
            Breadcrumbs.Add(breadCrumb);
            StandIn.StandInLog.Say("helpshift", "breadcrumb \"" + breadCrumb + "\"");
        }

        public void updateMetaData(Dictionary<string, object> metaData)
        {
            MetaData = metaData;
        }

        // With isAsync the count also comes back through didReceiveNotificationCount.
        public int getNotificationCount(bool isAsync)
        {
            if (isAsync)
                Send("didReceiveNotificationCount", UnreadCount.ToString());
            return UnreadCount;
        }

        public void showFAQs()
        {
            OpenSession("faqs");
        }

        // A conversation first asks the game for its metadata; reading it clears the unread count.
        public void showConversation()
        {
            Send("updateMetaData", "");
            UnreadCount = 0;
            OpenSession("conversation");
        }

        public void showAlertToRateAppWithURL(string url)
        {
            RateAppUrl = url;
        }

        // The support screen opens on the next frame and the person closes it on the one after.
        private void OpenSession(string sKind)
        {
            Sessions.Add(sKind);
            StandIn.StandInLog.Say("helpshift", sKind + " session began");
            StandIn.VendorLoop.Post(() => StandIn.StandInLog.Say("helpshift", sKind + " session ended"));
            if (!SessionDelegatesRegistered)
                return;
            Send("helpshiftSessionBegan", sKind);
            StandIn.VendorLoop.Post(() => Send("helpshiftSessionEnded", sKind));
        }

        private void Send(string sMethod, string sArg)
        {
            StandIn.VendorLoop.Send(CallbackObjectName, sMethod, sArg);
        }
    }
}
