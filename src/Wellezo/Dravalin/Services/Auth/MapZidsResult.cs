using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The zids of the user ids that have an account; the others are left out.
    /// </summary>
    public class MapZidsResult : Result<MapZidsError>
    {
        public MapZidsResult(Dictionary<Snuid, Zid> zidMappings)
        {
            ZidMappings = zidMappings;
        }

        public MapZidsResult(ErrorInfo<MapZidsError> error) : base(error)
        {
        }

        public Dictionary<Snuid, Zid> ZidMappings { get; private set; }
    }
}
