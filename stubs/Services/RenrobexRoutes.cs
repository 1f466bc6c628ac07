// Stand-in for the game's own server ("renrobex/" routes: Experiments, DeviceInfo), answering RenrobexServer in src.
using System.Collections.Generic;

namespace StandIn.Services
{
    /// <summary>
    /// "renrobex/Experiments" answers the experiment variables of the requesting zid from the
    /// EOS assignments (one entry per experiment); "renrobex/DeviceInfo" keeps the device reports.
    /// Other "renrobex/" calls are kept and answered with {}.
    /// </summary>
    public class RenrobexRoutes : IRouteGroup
    {
        private const string Prefix = "renrobex/";
        private readonly EosRoutes eos;

        public RenrobexRoutes(EosRoutes eos)
        {
            this.eos = eos;
            Reports = new List<ServiceRequest>();
        }

        /// <summary>
        /// Every call received (DeviceInfo reports included).
        /// </summary>
        public List<ServiceRequest> Reports { get; private set; }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, System.StringComparison.Ordinal))
            {
                return null;
            }
            Reports.Add(request);
            if (request.Path.Substring(Prefix.Length) != "Experiments")
            {
                return ServiceResponse.Json(new Dictionary<string, object>());
            }
            string zid = request.Field("zid");
            var results = new List<object>();
            var briefs = new List<string>();
            var seen = new HashSet<string>();
            foreach (EosRoutes.Assignment assignment in eos.Assignments)
            {
                EosRoutes.Assignment chosen = eos.Assignments.Find(a => a.Experiment == assignment.Experiment && a.Zid == zid)
                    ?? eos.Assignments.Find(a => a.Experiment == assignment.Experiment && a.Zid == null);
                if (chosen == null || !seen.Add(chosen.Experiment))
                {
                    continue;
                }
                var variables = new Dictionary<string, object>();
                foreach (var variable in chosen.Variables)
                {
                    variables[variable.Key] = variable.Value;
                }
                results.Add(new Dictionary<string, object> { { "experiment", chosen.Experiment }, { "variant", chosen.Variant }, { "variables", variables } });
                briefs.Add(chosen.Experiment + "=" + chosen.Variant);
            }
            request.NoteBatch("experiment", "experiments", briefs);
            request.Note += " for zid " + zid;
            return ServiceResponse.Json(results);
        }
    }
}
