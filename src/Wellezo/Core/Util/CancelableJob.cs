namespace Wellezo.Core.Util
{
    /// <summary>
    /// A queued job as the Batcher hands it to OnBeforeBatch listeners, who may cancel it before
    /// the batch is sent.
    /// </summary>
    public class CancelableJob<T>
    {
        public CancelableJob(T job)
        {
            Job = job;
        }

        public T Job { get; private set; }

        public bool IsCanceled { get; set; }

        public string CancelReason { get; set; }

        /// <summary>
        /// Failed batches this job has been part of, counting only counted retries.
        /// </summary>
        public int Retries { get; set; }
    }
}
