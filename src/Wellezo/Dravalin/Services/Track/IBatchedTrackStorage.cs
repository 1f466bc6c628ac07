using System;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Provides storage for track calls for later batching.
    /// </summary>
    /// <remarks>
    /// BatchedTrackService will call methods on BatchedTrackStorage's in the order specified below.
    /// </remarks>
    public interface IBatchedTrackStorage
    {
        /// <summary>
        /// Event fired for each TrackCall that is loaded on startup, after Init is called.
        /// </summary>
        event EventHandler<TrackCallEventArgs> OnTrackCallsLoaded;

        /// <summary>
        /// Init allows the IBatchedTrackStorage to read persisted track calls to the 
        /// BatchedTrackService
        /// </summary>
        void Init();

        /// <summary>
        /// Queues up a TrackCall for later sending.
        /// </summary>
        void Store(ITrackCall trackCall);

        /// <summary>
        /// Begins a track batch
        /// </summary>
        /// <returns>The ID of the batch being processed.</returns>
        int BeginBatch();

        /// <summary>
        /// Ends a track batch.
        /// </summary>
        void EndBatch(int batchId);
    }
}
