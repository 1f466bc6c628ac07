using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Log
{
    /// <summary>
    /// The client side log file service is experimental. Platforms implementing this service may have different level semantics.
    /// For instance iOS uses Alert, Critical and Emergency to represent what Android considers Error, for Android these
    /// are not used. This service passes on an undetermined set of <key, values> and passes it to the service. The values should not
    /// be null.
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Log an entry.
        /// </summary>
        Task<Result> Log(string level, Dictionary<string, string> entry);

        /// <summary>
        /// Log using a batched endpoint if available.
        /// </summary>
        Task<LogBatchResult> Log(IEnumerable<LogEntry> entries);

        /// <summary>
        /// Log a performance event.
        /// </summary>
        Task<Result> LogPerformance(IPerformanceMetric metric);

        /// <summary>
        /// Log performance events as a batch.
        /// </summary>
        Task<LogBatchResult> LogPerformance(IEnumerable<IPerformanceMetric> metrics);
    }
}
