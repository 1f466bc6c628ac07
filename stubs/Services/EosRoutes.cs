// Stand-in for the maker's experiment optimization service (EOS), answering the SDK's EOSService.
using System;
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// Routes "optimize/v3/assignments" and "optimize/v3/events". Assignments are answered from
    /// the ones set with SetAssignment (for one zid, or for everyone); an experiment without one
    /// is answered with the EXPERIMENT_DOES_NOT_EXIST error. Events are kept.
    /// </summary>
    public class EosRoutes : IRouteGroup
    {
        public EosRoutes()
        {
            Assignments = new List<Assignment>();
            Events = new List<Dictionary<string, object>>();
        }

        public List<Assignment> Assignments { get; private set; }

        /// <summary>
        /// Each event received, with the request's "zid" added.
        /// </summary>
        public List<Dictionary<string, object>> Events { get; private set; }

        /// <summary>
        /// Puts the player zid (null: every player) into a variant of an experiment.
        /// </summary>
        public void SetAssignment(string experiment, string variant, Dictionary<string, string> variables = null, string zid = null)
        {
            Assignments.RemoveAll(a => a.Experiment == experiment && a.Zid == zid);
            Assignments.Add(new Assignment(experiment, variant, variables ?? new Dictionary<string, string>(), zid));
        }

        /// <summary>
        /// Sets, for every player, the assignments of a seed's JSON text: [{"experiment", "variant",
        /// "variables": {name: value}}]; a value that is no string is handed out as its JSON text.
        /// </summary>
        public void Seed(string json)
        {
            foreach (Dictionary<string, object> item in (List<object>)JsonText.Parse(json))
            {
                var variables = new Dictionary<string, string>();
                foreach (var variable in (Dictionary<string, object>)item["variables"])
                {
                    variables[variable.Key] = variable.Value as string ?? JsonText.Write(variable.Value);
                }
                SetAssignment(Text(item, "experiment"), Text(item, "variant"), variables);
            }
        }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (request.Path == "optimize/v3/assignments")
            {
                return Assign(request);
            }
            if (request.Path == "optimize/v3/events")
            {
                return LogEvents(request);
            }
            return null;
        }

        private Assignment Find(string experiment, string zid)
        {
            return Assignments.Find(a => a.Experiment == experiment && a.Zid == zid) ?? Assignments.Find(a => a.Experiment == experiment && a.Zid == null);
        }

        private ServiceResponse Assign(ServiceRequest request)
        {
            string zid = request.Field("zid");
            var data = new List<object>();
            var briefs = new List<string>();
            foreach (Dictionary<string, object> item in Items(request, "assignments"))
            {
                string experiment = Text(item, "experiment");
                Assignment assignment = Find(experiment, zid);
                briefs.Add(experiment + (assignment != null ? "=" + assignment.Variant : ": none"));
                if (assignment == null)
                {
                    var error = new Dictionary<string, object> { { "code", "EXPERIMENT_DOES_NOT_EXIST" }, { "message", "No experiment " + experiment } };
                    data.Add(new Dictionary<string, object> { { "experiment", experiment }, { "error", error } });
                    continue;
                }
                var variables = new Dictionary<string, object>();
                foreach (var variable in assignment.Variables)
                {
                    variables[variable.Key] = variable.Value;
                }
                data.Add(new Dictionary<string, object>
                {
                    { "experiment", experiment },
                    { "variant", assignment.Variant },
                    { "eventPayload", experiment + ":" + assignment.Variant + ":" + zid },
                    { "variables", variables }
                });
            }
            request.NoteBatch("assignment", "assignments", briefs);
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private ServiceResponse LogEvents(ServiceRequest request)
        {
            string zid = request.Field("zid");
            var data = new List<object>();
            var briefs = new List<string>();
            foreach (Dictionary<string, object> item in Items(request, "events"))
            {
                string experiment = Text(item, "experiment");
                item["zid"] = zid;
                Events.Add(item);
                briefs.Add(experiment + " " + Text(item, "type"));
                if (Find(experiment, zid) != null)
                {
                    data.Add(new Dictionary<string, object> { { "experiment", experiment }, { "success", true } });
                }
                else
                {
                    data.Add(new Dictionary<string, object> { { "experiment", experiment }, { "success", false }, { "error", "EXPERIMENT_DOES_NOT_EXIST" } });
                }
            }
            request.NoteBatch("event", "events", briefs);
            return ServiceResponse.Json(new Dictionary<string, object> { { "data", data } });
        }

        private static IEnumerable<Dictionary<string, object>> Items(ServiceRequest request, string key)
        {
            object value;
            var list = request.JsonObject.TryGetValue(key, out value) ? value as List<object> : null;
            foreach (object item in list ?? new List<object>())
            {
                var dict = item as Dictionary<string, object>;
                if (dict != null)
                {
                    yield return dict;
                }
            }
        }

        private static string Text(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        public class Assignment
        {
            public Assignment(string experiment, string variant, Dictionary<string, string> variables, string zid)
            {
                Experiment = experiment;
                Variant = variant;
                Variables = variables;
                Zid = zid;
            }

            public string Experiment { get; private set; }

            public string Variant { get; private set; }

            public Dictionary<string, string> Variables { get; private set; }

            public string Zid { get; private set; }
        }
    }
}
