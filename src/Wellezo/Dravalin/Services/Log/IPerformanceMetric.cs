using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
    /// <summary>
    /// This service allows collecting metrics from the clients.
    /// </summary>
    public interface IPerformanceMetric
    {
        string Metric { get; }

        /// <summary>
        /// Returns the metric as a key-value map for JSON serialization.
        /// </summary>
        Dictionary<string, object> ToJson();
    }
}
