// Stand-in for Facebook's servers: a small in-memory graph (the stand-in user, friends, app requests) and the app events sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Facebook.Unity
{
    public static class FacebookStandIn
    {
        public class AppEvent
        {
            public AppEvent(string sName, float? fValueToSum, Dictionary<string, object> oParameters)
            {
                Name = sName;
                ValueToSum = fValueToSum;
                Parameters = oParameters;
            }

            public string Name { get; private set; }
            public float? ValueToSum { get; private set; }
            public Dictionary<string, object> Parameters { get; private set; }
        }

        // Graph objects by id, each a set of fields ("id", "name", ...).
        public static readonly Dictionary<string, Dictionary<string, object>> Nodes = new Dictionary<string, Dictionary<string, object>>();
        public static readonly List<string> FriendIds = new List<string>();
        // App requests sent to the stand-in user (graph objects) and those the user sent.
        public static readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
        public static readonly List<Dictionary<string, object>> SentRequests = new List<Dictionary<string, object>>();
        public static readonly List<AppEvent> AppEvents = new List<AppEvent>();
        public static string UserId { get; private set; }

        private static long ms_nNextId;

        static FacebookStandIn()
        {
            ClearGraph();
        }

        private static void ClearGraph()
        {
            Nodes.Clear();
            FriendIds.Clear();
            Requests.Clear();
            SentRequests.Clear();
            AppEvents.Clear();
            ms_nNextId = 1000000000001;
            UserId = "100000000000001";
            AddUser(UserId, "Stand-In User", true)["email"] = "stand-in.user@example.com";
        }

        // The app events logged, each printed as Facebook's event log would show it.
        internal static void AddAppEvent(AppEvent oEvent)
        {
            AppEvents.Add(oEvent);
            List<string> aParams = new List<string>();
            if (oEvent.Parameters != null)
                foreach (KeyValuePair<string, object> kv in oEvent.Parameters)
                    aParams.Add(kv.Key + "=" + kv.Value);
            StandIn.StandInLog.Say("facebook", "app event " + oEvent.Name + (oEvent.ValueToSum.HasValue ? " " + oEvent.ValueToSum.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "")
                + (aParams.Count > 0 ? " (" + string.Join(", ", aParams) + ")" : ""));
        }

        // A friend who plays the game shows under /me/friends, one who doesn't under /me/invitable_friends.
        public static Dictionary<string, object> AddFriend(string sId, string sName, bool bInstalled = true)
        {
            FriendIds.Add(sId);
            return AddUser(sId, sName, bInstalled);
        }

        // An app request from sFromId to the stand-in user; returns its id.
        public static string AddRequest(string sFromId, string sMessage, string sData)
        {
            Dictionary<string, object> oRequest = new Dictionary<string, object>
            {
                { "id", NewId() + "_" + UserId },
                { "application", new Dictionary<string, object> { { "id", FB.AppId } } },
                { "from", Ref(sFromId) },
                { "to", Ref(UserId) },
                { "message", sMessage },
                { "data", sData },
                { "created_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000") }
            };
            Requests.Add(oRequest);
            return (string)oRequest["id"];
        }

        // The graph of a seed's JSON text: {"Friends": [{"id", "name", "installed"}], "Requests":
        // [{"from", "message", "data"}]}, a request's data written as JSON (its text is what is sent).
        public static void Seed(string sJson)
        {
            using (JsonDocument oSeed = JsonDocument.Parse(sJson))
            {
                foreach (JsonElement oFriend in oSeed.RootElement.GetProperty("Friends").EnumerateArray())
                    AddFriend(oFriend.GetProperty("id").GetString(), oFriend.GetProperty("name").GetString(), oFriend.GetProperty("installed").GetBoolean());
                foreach (JsonElement oRequest in oSeed.RootElement.GetProperty("Requests").EnumerateArray())
                    AddRequest(oRequest.GetProperty("from").GetString(), oRequest.GetProperty("message").GetString(), oRequest.GetProperty("data").GetRawText());
            }
        }

        internal static StandInResult LogIn(IEnumerable<string> permissions)
        {
            HashSet<string> oGranted = new HashSet<string>(AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.Permissions : new string[0]);
            if (permissions != null)
                oGranted.UnionWith(permissions);
            DateTime oExpires = DateTime.UtcNow.AddDays(60);
            AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), UserId, oExpires, oGranted);
            return new StandInResult(new Dictionary<string, object>
            {
                { "access_token", AccessToken.CurrentAccessToken.TokenString },
                { "user_id", UserId },
                { "expiration_timestamp", new DateTimeOffset(oExpires).ToUnixTimeSeconds().ToString() },
                { "granted_permissions", oGranted.ToList() },
                { "declined_permissions", new List<string>() }
            });
        }

        // query: "/node", "/node/edge", optionally "?field=value&..." (fields, offset, limit).
        internal static StandInResult Graph(string sQuery, HttpMethod eMethod, IDictionary<string, string> oForm)
        {
            if (!FB.IsLoggedIn)
                return StandInResult.Failed("An active access token must be used to query information about the current user.");
            Dictionary<string, string> oArgs = new Dictionary<string, string>();
            string sPath = sQuery ?? "";
            int nQuery = sPath.IndexOf('?');
            if (nQuery >= 0)
            {
                foreach (string sPair in sPath.Substring(nQuery + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] aKV = sPair.Split(new[] { '=' }, 2);
                    oArgs[Uri.UnescapeDataString(aKV[0])] = aKV.Length > 1 ? Uri.UnescapeDataString(aKV[1]) : "";
                }
                sPath = sPath.Substring(0, nQuery);
            }
            if (oForm != null)
                foreach (KeyValuePair<string, string> kv in oForm)
                    oArgs[kv.Key] = kv.Value;
            List<string> aParts = sPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (aParts.Count > 0 && aParts[0].Length > 1 && aParts[0][0] == 'v' && char.IsDigit(aParts[0][1]))
                aParts.RemoveAt(0); // version prefix, e.g. "v2.5"
            // Only a node, or a node with one edge, is served here; longer paths fail, although
            // the Graph API serves them.
            if (aParts.Count == 0 || aParts.Count > 2)
                return StandInResult.Failed("Unsupported " + eMethod + " request: " + sQuery);
            string sNode = aParts[0] == "me" ? UserId : aParts[0];
            string sFields;
            oArgs.TryGetValue("fields", out sFields);

            if (aParts.Count == 1)
            {
                Dictionary<string, object> oRequest = Requests.FirstOrDefault(r => (string)r["id"] == sNode);
                if (eMethod == HttpMethod.DELETE)
                {
                    if (oRequest == null)
                        return StandInResult.Failed("Unsupported delete request: " + sQuery);
                    Requests.Remove(oRequest);
                    return new StandInResult(new Dictionary<string, object> { { "success", true } });
                }
                Dictionary<string, object> oNode;
                if (eMethod == HttpMethod.GET && (Nodes.TryGetValue(sNode, out oNode) || (oNode = oRequest) != null))
                {
                    Dictionary<string, object> oAnswer = Select(oNode, sFields);
                    if (!AccessToken.CurrentAccessToken.Permissions.Contains("email"))
                        oAnswer.Remove("email"); // the e-mail only with that permission
                    return new StandInResult(oAnswer);
                }
                return StandInResult.Failed("Unsupported " + eMethod + " request: " + sQuery);
            }

            if (sNode != UserId || eMethod != HttpMethod.GET)
                return StandInResult.Failed("Unsupported " + eMethod + " request: " + sQuery);
            IEnumerable<Dictionary<string, object>> oItems;
            switch (aParts[1])
            {
                // No user_friends permission is needed here, while the Graph API asks for it
                // before listing friends.
                case "friends":
                    oItems = FriendIds.Select(id => Nodes[id]).Where(n => (bool)n["installed"]);
                    break;
                case "invitable_friends":
                    oItems = FriendIds.Select(id => Nodes[id]).Where(n => !(bool)n["installed"]);
                    break;
                case "apprequests":
                    oItems = Requests;
                    break;
                case "permissions":
                    oItems = AccessToken.CurrentAccessToken.Permissions.Select(p => new Dictionary<string, object> { { "permission", p }, { "status", "granted" } });
                    break;
                default:
                    return StandInResult.Failed("Unsupported get request: " + sQuery);
            }
            // total_count counts only the items of this edge, so for friends it counts only those
            // who have the game. The Graph API's friends summary counts all the user's friends. No
            // paging cursors are returned, only the slice that offset and limit select.
            int nTotal = oItems.Count();
            string sArg;
            int nArg;
            if (oArgs.TryGetValue("offset", out sArg) && int.TryParse(sArg, out nArg))
                oItems = oItems.Skip(nArg);
            if (oArgs.TryGetValue("limit", out sArg) && int.TryParse(sArg, out nArg))
                oItems = oItems.Take(nArg);
            List<object> oData = oItems.Select(n => (object)Select(n, sFields)).ToList();
            return new StandInResult(new Dictionary<string, object>
            {
                { "data", oData },
                { "summary", new Dictionary<string, object> { { "total_count", nTotal } } }
            });
        }

        // The request dialog: with no recipients given, the user picks every friend not excluded,
        // up to maxRecipients; picking nobody cancels.
        internal static StandInResult SendRequest(string sMessage, IEnumerable<string> to, IEnumerable<string> excludeIds, int? maxRecipients, string sData, string sTitle)
        {
            if (!FB.IsLoggedIn)
                return StandInResult.Failed("The user is not logged in.");
            List<string> aTo = to != null ? to.ToList() : FriendIds.Where(id => excludeIds == null || !excludeIds.Contains(id)).ToList();
            if (maxRecipients.HasValue && aTo.Count > maxRecipients.Value)
                aTo = aTo.Take(maxRecipients.Value).ToList();
            if (aTo.Count == 0)
            {
                StandIn.StandInLog.Say("facebook", "request dialog cancelled: no friend to pick");
                return new StandInResult(new Dictionary<string, object> { { "cancelled", true } }, null, true);
            }
            string sId = NewId().ToString();
            SentRequests.Add(new Dictionary<string, object>
            {
                { "id", sId }, { "to", aTo }, { "message", sMessage }, { "data", sData }, { "title", sTitle }
            });
            StandIn.StandInLog.Say("facebook", "request " + sId + " sent to " + aTo.Count + (aTo.Count == 1 ? " friend" : " friends") + ": \"" + sMessage + "\"");
            return new StandInResult(new Dictionary<string, object> { { "request", sId }, { "to", aTo } });
        }

        private static Dictionary<string, object> AddUser(string sId, string sName, bool bInstalled)
        {
            string[] aNames = sName.Split(new[] { ' ' }, 2);
            Dictionary<string, object> oNode = new Dictionary<string, object>
            {
                { "id", sId }, { "name", sName }, { "first_name", aNames[0] }, { "last_name", aNames.Length > 1 ? aNames[1] : "" },
                { "installed", bInstalled }
            };
            Nodes[sId] = oNode;
            return oNode;
        }

        private static Dictionary<string, object> Ref(string sId)
        {
            Dictionary<string, object> oNode;
            return new Dictionary<string, object> { { "id", sId }, { "name", Nodes.TryGetValue(sId, out oNode) ? oNode["name"] : "" } };
        }

        private static long NewId()
        {
            return ms_nNextId++;
        }

        // The node's fields that "fields" names (top-level names of e.g. "id,name,picture.width(50){url}"),
        // or all of them; fields the node lacks are left out, as the graph does.
        private static Dictionary<string, object> Select(Dictionary<string, object> oNode, string sFields)
        {
            // With no fields named, every stored field is returned. The Graph API gives only a
            // node's default fields, which for a user are id and name.
            if (string.IsNullOrEmpty(sFields))
                return new Dictionary<string, object>(oNode);
            Dictionary<string, object> oOut = new Dictionary<string, object>();
            int nDepth = 0, nStart = 0;
            for (int i = 0; i <= sFields.Length; i++)
            {
                char c = i < sFields.Length ? sFields[i] : ',';
                if (c == '(' || c == '{') nDepth++;
                else if (c == ')' || c == '}') nDepth--;
                else if (c == ',' && nDepth == 0)
                {
                    // Only the top-level name is kept, and a field's modifiers and subfields are
                    // dropped. For example, "picture.width(50){url}" returns the node's whole
                    // stored picture value, if it has one, rather than the sub-selection the Graph
                    // API would give.
                    string sName = new string(sFields.Substring(nStart, i - nStart).Trim().TakeWhile(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
                    object oValue;
                    if (oNode.TryGetValue(sName, out oValue))
                        oOut[sName] = oValue;
                    nStart = i + 1;
                }
            }
            if (!oOut.ContainsKey("id") && oNode.ContainsKey("id"))
                oOut["id"] = oNode["id"];
            return oOut;
        }
    }
}
