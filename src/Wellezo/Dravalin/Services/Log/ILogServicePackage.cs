using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Log
{
    /// <summary>
    /// <para>Links all Wellezo Development Kit logging service pieces together into the service layer.</para>
    /// 
    /// <para>This module depends on the DRAVALIN platform, threading and Core layers.</para>
    /// </summary>
    public interface ILogServicePackage
    {
        ILogService Service { get; }

        /// <summary>
        /// Log entries and performance metrics use separate batcher settings, so each can be tuned
        /// on its own.
        /// </summary>
        BatcherSettings LogBatcherSettings { get; }

        BatcherSettings PerformanceBatcherSettings { get; }
    }
}
