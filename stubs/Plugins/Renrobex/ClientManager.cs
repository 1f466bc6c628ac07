// Stand-in for the device plug-in's games-service client (Java com.renrobexplugin.gpg.core.ClientManager), written from ZGooglePlayGamesClient's calls.
using System;
using System.Collections.Generic;

namespace StandIn.Renrobex
{
    /// <summary>
    /// The one games-service client of the device (GetInstance). Sign-in needs initPlayServices first
    /// and answers on a later frame by a message to the "ZGooglePlayGamesClient" object, as the Java
    /// side does; the signed-in player is the machine's user. The achievements unlocked and each
    /// leaderboard's best score are kept while signed in, and printed.
    /// </summary>
    [JavaClass("com.renrobexplugin.gpg.core.ClientManager")]
    public class ClientManager : IJavaObject
    {
        private const string Listener = "ZGooglePlayGamesClient";
        private static ClientManager ms_oInstance;
        private bool m_bInited;
        private bool m_bConnected;

        public static readonly HashSet<string> Unlocked = new HashSet<string>();
        public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

        public static ClientManager GetInstance()
        {
            return ms_oInstance ?? (ms_oInstance = new ClientManager());
        }

        public object Call(string methodName, object[] args)
        {
            string sId = args != null && args.Length > 0 ? args[0] as string : null;
            switch (methodName)
            {
                case "initPlayServices":
                    m_bInited = true;
                    break;
                case "signIn":
                    VendorLoop.Post(SignIn);
                    break;
                case "isConnected":
                    return m_bConnected;
                case "unlockAchievement":
                    if (m_bConnected && Unlocked.Add(sId))
                        StandInLog.Say("games", "achievement " + sId + " unlocked");
                    break;
                case "submitLeaderboardScore":
                    if (!m_bConnected)
                        break;
                    long nScore = Convert.ToInt64(args[1]);
                    Scores.TryGetValue(sId, out long nBest);
                    Scores[sId] = Math.Max(nBest, nScore);
                    StandInLog.Say("games", "score " + nScore + " posted to " + sId + " (best " + Scores[sId] + ")");
                    break;
            }
            return null;
        }

        private void SignIn()
        {
            if (!m_bInited)
            {
                VendorLoop.Send(Listener, "ServiceConnectionFailed", "play services not initialised");
                return;
            }
            m_bConnected = true;
            StandInLog.Say("games", "signed in as " + Environment.UserName);
            VendorLoop.Send(Listener, "ServiceConnected", "");
        }
    }
}
