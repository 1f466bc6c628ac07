/*
 * Carries the event data for a batch of track calls, each wrapped in a CancelableJob, together
 * with whether the batch is high priority. Both values are set once in the constructor and are
 * read-only from outside.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Track batch event args.
    /// </summary>
    public class CancelableTrackBatchEventArgs : EventArgs
    {
        public CancelableTrackBatchEventArgs(IEnumerable<CancelableJob<ITrackCall>> trackCalls, bool isHighPriority)
        {
            TrackCalls = trackCalls;
            IsHighPriority = isHighPriority;
        }

        public IEnumerable<CancelableJob<ITrackCall>> TrackCalls
        {
            get;
            private set;
        }

        public bool IsHighPriority
        {
            get;
            private set;
        }
    }
}
