using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The player ids of the zids that have one; a zid without one is left out.
    /// </summary>
    public class GetPidsForPrimaryZidsResult : Result
    {
        public GetPidsForPrimaryZidsResult(Dictionary<Zid, PidInfo> zidMappings)
        {
            ZidMappings = zidMappings;
        }

        public GetPidsForPrimaryZidsResult(ErrorInfo error) : base(error)
        {
        }

        public Dictionary<Zid, PidInfo> ZidMappings { get; private set; }
    }
}
