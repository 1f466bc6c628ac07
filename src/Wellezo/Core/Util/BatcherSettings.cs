namespace Wellezo.Core.Util
{
    /// <summary>
    /// Limits for a Batcher: jobs per batch, jobs kept in the queue (the oldest are dropped beyond
    /// it), batches running at once, seconds between batches and retries a job gets after a
    /// failed batch before it is dropped.
    /// </summary>
    public class BatcherSettings
    {
        public BatcherSettings(int maxBatchSize, int maxQueuedJobs, int maxConcurrentBatches, float batchIntervalSeconds, int maxRetries)
        {
            MaxBatchSize = maxBatchSize;
            MaxQueuedJobs = maxQueuedJobs;
            MaxConcurrentBatches = maxConcurrentBatches;
            BatchIntervalSeconds = batchIntervalSeconds;
            MaxRetries = maxRetries;
        }

        public int MaxBatchSize { get; private set; }

        public int MaxQueuedJobs { get; private set; }

        public int MaxConcurrentBatches { get; private set; }

        public float BatchIntervalSeconds { get; private set; }

        public int MaxRetries { get; private set; }
    }
}
