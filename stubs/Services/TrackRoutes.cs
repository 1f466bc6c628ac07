// Stand-in for the maker's track (analytics) service, answering the SDK's TrackServiceJson.
using System;
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// Routes under "track/". Every track call received is kept in Calls: a batch ("logMulti",
    /// "logMultiCount", "setDeferredTrack") as one call per entry. Single calls are answered
    /// "true", batches with one true per entry; send keys and deferred batch keys are made up and
    /// kept.
    /// </summary>
    public class TrackRoutes : IRouteGroup
    {
        private const string Prefix = "track/";
        private int nextKey = 1;

        public TrackRoutes()
        {
            Calls = new List<TrackCall>();
            SendKeys = new List<string>();
            AnalyticsFlow = "default";
        }

        public List<TrackCall> Calls { get; private set; }

        public List<string> SendKeys { get; private set; }

        /// <summary>
        /// What getAnalyticsFlow and getSandboxAndAnalyticsFlow answer.
        /// </summary>
        public string AnalyticsFlow { get; set; }

        public bool IsSandbox { get; set; }

        /// <summary>
        /// The calls of one kind, e.g. "count", "visit", "associate".
        /// </summary>
        public List<TrackCall> CallsOf(string eventType)
        {
            return Calls.FindAll(c => c.Event == eventType);
        }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string route = request.Path.Substring(Prefix.Length);
            Dictionary<string, object> body = request.JsonObject;
            switch (route)
            {
                case "logMulti":
                    return Batch(request, body, "data", null);
                case "logMultiCount":
                    return Batch(request, body, "logs", "count");
                case "buildSendKey":
                case "rebuildSendKey":
                    Calls.Add(new TrackCall(route, body, request));
                    string sendKey = "sk" + (nextKey++);
                    SendKeys.Add(sendKey);
                    request.Note = "send key " + sendKey;
                    return ServiceResponse.Text(sendKey);
                case "initDeferredTrack":
                    Calls.Add(new TrackCall(route, body, request));
                    request.Note = "deferred batch batch" + nextKey;
                    return ServiceResponse.Json(new Dictionary<string, object> { { "data", "batch" + (nextKey++) } });
                case "setDeferredTrack":
                    int first = Calls.Count;
                    foreach (object item in List(body, "batchedTrackCalls"))
                    {
                        var deferred = item as Dictionary<string, object> ?? new Dictionary<string, object>();
                        object callback;
                        deferred.TryGetValue("callback", out callback);
                        object parameters;
                        deferred.TryGetValue("params", out parameters);
                        string name = Convert.ToString(callback);
                        Calls.Add(new TrackCall(EventOf(name.StartsWith("track.", StringComparison.Ordinal) ? name.Substring(6) : name),
                            parameters as Dictionary<string, object> ?? new Dictionary<string, object>(), request));
                    }
                    request.NoteBatch("call", "calls", Calls.GetRange(first, Calls.Count - first).ConvertAll(c => c.Brief));
                    return ServiceResponse.Text("true");
                case "getAnalyticsFlow":
                case "getSandboxAndAnalyticsFlow":
                    var data = new Dictionary<string, object> { { "analyticsFlow", AnalyticsFlow }, { "isSandbox", IsSandbox } };
                    return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
                default:
                    Calls.Add(new TrackCall(EventOf(route), body, request));
                    request.Note = Calls[Calls.Count - 1].Brief;
                    return ServiceResponse.Text("true");
            }
        }

        private ServiceResponse Batch(ServiceRequest request, Dictionary<string, object> body, string listKey, string eventType)
        {
            var answers = new List<object>();
            var briefs = new List<string>();
            foreach (object item in List(body, listKey))
            {
                var fields = item as Dictionary<string, object> ?? new Dictionary<string, object>();
                // The batch's identity fields (zid, clientId, ...) apply to every entry.
                foreach (var shared in body)
                {
                    if (shared.Key != listKey && !fields.ContainsKey(shared.Key))
                    {
                        fields[shared.Key] = shared.Value;
                    }
                }
                object type;
                fields.TryGetValue("ztrackEvent", out type);
                Calls.Add(new TrackCall(eventType ?? Convert.ToString(type), fields, request));
                briefs.Add(Calls[Calls.Count - 1].Brief);
                answers.Add(true);
            }
            request.NoteBatch("call", "calls", briefs);
            return ServiceResponse.Json(answers);
        }

        private static List<object> List(Dictionary<string, object> body, string key)
        {
            object value;
            return body.TryGetValue(key, out value) && value is List<object> ? (List<object>)value : new List<object>();
        }

        /// <summary>
        /// "logCount" -> "count".
        /// </summary>
        private static string EventOf(string route)
        {
            if (route.StartsWith("log", StringComparison.Ordinal) && route.Length > 3)
            {
                return char.ToLowerInvariant(route[3]) + route.Substring(4);
            }
            return route;
        }

        public class TrackCall
        {
            public TrackCall(string eventType, Dictionary<string, object> fields, ServiceRequest request)
            {
                Event = eventType;
                Fields = fields;
                Request = request;
            }

            /// <summary>
            /// The kind of call: "count", "visit", "associate", "install", ...
            /// </summary>
            public string Event { get; private set; }

            public Dictionary<string, object> Fields { get; private set; }

            public ServiceRequest Request { get; private set; }

            /// <summary>
            /// A field as text, or null.
            /// </summary>
            public string Field(string name)
            {
                object value;
                return Fields.TryGetValue(name, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
            }

            /// <summary>
            /// The call in a few words: a count with its counter, kingdom and phylum ("count session started"),
            /// another call with its attribute ("associate language").
            /// </summary>
            public string Brief
            {
                get
                {
                    string[] words = Field("counter") != null ? new[] { Event, Field("counter"), Field("kingdom"), Field("phylum") } : new[] { Event, Field("attribute") };
                    return string.Join(" ", Array.FindAll(words, w => !string.IsNullOrEmpty(w)));
                }
            }

            public override string ToString()
            {
                return Event + " " + JsonText.Write(Fields);
            }
        }
    }
}
