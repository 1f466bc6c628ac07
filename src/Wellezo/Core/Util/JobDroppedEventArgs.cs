using System;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// A job the Batcher gave up on, with the cause and, for a cancel, the reason given.
    /// </summary>
    public class JobDroppedEventArgs<T> : EventArgs
    {
        public JobDroppedEventArgs(T job, JobDroppedCause cause, string cancelReason = null)
        {
            Job = job;
            Cause = cause;
            CancelReason = cancelReason;
        }

        public T Job { get; private set; }

        public JobDroppedCause Cause { get; private set; }

        public string CancelReason { get; private set; }
    }
}
