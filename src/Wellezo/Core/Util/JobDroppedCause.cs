/*
 * Why a job was dropped: the queue was full, the retries ran out, or the job was canceled.
 */
namespace Wellezo.Core.Util
{
    public enum JobDroppedCause
    {
        QueueSizeExceeded,
        MaxRetriesReached,
        Canceled,
    }
}
