/*
 * Carries the answer of a primary-zid lookup. On success it holds the map from each player id to
 * its zid; on failure it holds the error given to the base Result, and PidMappings stays null.
 */
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// The primary zid of each known player id.
    /// </summary>
    public class GetPrimaryZidsForPidsResult : Result
    {
        public GetPrimaryZidsForPidsResult(Dictionary<Pid, Zid> pidMappings)
        {
            PidMappings = pidMappings;
        }

        public GetPrimaryZidsForPidsResult(ErrorInfo error) : base(error)
        {
        }

        public Dictionary<Pid, Zid> PidMappings { get; private set; }
    }
}
