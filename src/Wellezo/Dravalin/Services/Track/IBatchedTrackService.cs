/*
 * Extends ITrackService with batched sending. Events fire before a batch is sent (the args can
 * cancel it), after it is sent, when a call is dropped and when a call is loaded. SendImmediately
 * sends without waiting for the batch.
 */
using System;

namespace Wellezo.Dravalin.Services.Track
{
    public interface IBatchedTrackService : ITrackService
    {
        event EventHandler<CancelableTrackBatchEventArgs> OnBeforeSend;

        event EventHandler<TrackCallDroppedEventArgs> OnCallDropped;

        event EventHandler<TrackBatchEventArgs> OnAfterSent;

        event EventHandler<TrackCallEventArgs> OnTrackCallLoaded;

        void SendImmediately();
    }
}
