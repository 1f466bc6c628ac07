// Stand-in for the maker's log service, answering the SDK's LogService and the IAP log service.
using System;
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// Routes under "log/v1/app/{appId}/": "level/{level}", "levels" (a batch in "data"),
    /// "perf/sn/{sn}/client/{client}/metric/{metric}" and ".../metrics" (a batch). Entries and
    /// metrics are kept; a batch is answered with one status_code 0 per entry.
    /// </summary>
    public class LogRoutes : IRouteGroup
    {
        private const string Prefix = "log/v1/app/";

        public LogRoutes()
        {
            Entries = new List<LogEntry>();
            Metrics = new List<LogEntry>();
        }

        public List<LogEntry> Entries { get; private set; }

        public List<LogEntry> Metrics { get; private set; }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string[] parts = request.Path.Substring(Prefix.Length).Split('/');
            if (parts.Length < 2)
            {
                return null;
            }
            string appId = parts[0];
            Dictionary<string, object> body = request.JsonObject;
            if (parts.Length == 3 && parts[1] == "level")
            {
                Entries.Add(new LogEntry(appId, parts[2], body));
                request.Note = Entries[Entries.Count - 1].Brief;
                return ServiceResponse.Json(new Dictionary<string, object> { { "status", true } });
            }
            if (parts.Length == 2 && parts[1] == "levels")
            {
                return Batch(request, appId, "level", Entries, "entry", "entries");
            }
            if (parts.Length >= 6 && parts[1] == "perf")
            {
                if (parts.Length == 8 && parts[6] == "metric")
                {
                    Metrics.Add(new LogEntry(appId, parts[7], body));
                    request.Note = "metric " + parts[7];
                    return ServiceResponse.Json(new Dictionary<string, object> { { "status", true } });
                }
                if (parts.Length == 7 && parts[6] == "metrics")
                {
                    return Batch(request, appId, "metric", Metrics, "metric", "metrics");
                }
            }
            return null;
        }

        private static ServiceResponse Batch(ServiceRequest request, string appId, string kindKey, List<LogEntry> store, string one, string many)
        {
            object data;
            var list = request.JsonObject.TryGetValue("data", out data) ? data as List<object> : null;
            var answers = new List<object>();
            var briefs = new List<string>();
            foreach (object item in list ?? new List<object>())
            {
                var fields = item as Dictionary<string, object> ?? new Dictionary<string, object>();
                object kind;
                fields.TryGetValue(kindKey, out kind);
                store.Add(new LogEntry(appId, Convert.ToString(kind), fields));
                briefs.Add(kindKey == "level" ? store[store.Count - 1].Brief : Convert.ToString(kind));
                answers.Add(new Dictionary<string, object> { { "status_code", 0 } });
            }
            request.NoteBatch(one, many, briefs);
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", answers } });
        }

        public class LogEntry
        {
            public LogEntry(string appId, string kind, Dictionary<string, object> fields)
            {
                AppId = appId;
                Kind = kind;
                Fields = fields;
            }

            public string AppId { get; private set; }

            /// <summary>
            /// The level ("error", "warn", ...) of a log entry, the metric name of a metric.
            /// </summary>
            public string Kind { get; private set; }

            public Dictionary<string, object> Fields { get; private set; }

            public string Field(string name)
            {
                object value;
                return Fields.TryGetValue(name, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
            }

            /// <summary>
            /// A log entry in a few words: its level and message (or, for an entry with none, its code), e.g.
            /// error "Save file failed its checksum", warn "purchase_failed".
            /// </summary>
            public string Brief
            {
                get
                {
                    string message = (Field("message") ?? Field("code") ?? "").Split('\n')[0].Trim();
                    return Kind + " \"" + (message.Length > 80 ? message.Substring(0, 80) + "..." : message) + "\"";
                }
            }

            public override string ToString()
            {
                return Kind + " " + JsonText.Write(Fields);
            }
        }
    }
}
