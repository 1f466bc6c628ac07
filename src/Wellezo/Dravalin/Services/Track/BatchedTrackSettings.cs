/*
 * Groups the configuration for batched track sending: one batcher setting per priority level, plus
 * four integer limits used for flood detection.
 */
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Track
{
    public class BatchedTrackSettings
    {
        /// <summary>
        /// Every argument is optional. A bare call leaves both batcher settings null and all four
        /// flood limits at zero, and nothing is validated here.
        /// </summary>
        public BatchedTrackSettings(BatcherSettings normalPrioritySettings = null, BatcherSettings highPrioritySettings = null, int maxBatchesSentBeforeFlood = 0, int maxCallsSentBeforeFlood = 0, int maxCallsQueuedBeforeFlood = 0, int floodTimeInMilliseconds = 0)
        {
            NormalPrioritySettings = normalPrioritySettings;
            HighPrioritySettings = highPrioritySettings;
            MaxBatchesSentBeforeFlood = maxBatchesSentBeforeFlood;
            MaxCallsSentBeforeFlood = maxCallsSentBeforeFlood;
            MaxCallsQueuedBeforeFlood = maxCallsQueuedBeforeFlood;
            FloodTimeInMilliseconds = floodTimeInMilliseconds;
        }

        public BatcherSettings NormalPrioritySettings { get; set; }
        public BatcherSettings HighPrioritySettings { get; set; }

        // Parameters for flood detection and resolution:
        public int MaxBatchesSentBeforeFlood { get; set; }
        public int MaxCallsSentBeforeFlood { get; set; }
        public int MaxCallsQueuedBeforeFlood { get; set; }
        public int FloodTimeInMilliseconds { get; set; }
    }
}
