using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.EOS
{
    /// <summary>
    /// Both calls take a nullable user; pass null to omit the Zid.
    /// </summary>
    public interface IEOSService
    {
        /// <summary>
        /// Get bucket assignments for a given user and experiments and attributes.
        /// </summary>
        /// <param name="experiments">Experiments.</param>
        /// <param name="attributes">Attributes.</param>
        /// <param name="user">User.</param>
        Task<AssignmentsResult> Assignments(IEnumerable<string> experiments, Dictionary<string, string> attributes, Zid? user);

        /// <summary>
        /// Log events for a given user.
        /// </summary>
        Task<LogEventsResult> LogEvents(IEnumerable<EOSEvent> events, Zid? user);
    }
}
