/*
 * Carries the event data for one dropped track call: the call, its priority, the cause and an
 * optional cancel reason, all fixed at construction.
 */
using System;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Track call dropped event args.
	/// </summary>
	public class TrackCallDroppedEventArgs : EventArgs
	{
		public TrackCallDroppedEventArgs(ITrackCall droppedCall, bool isHighPriority, TrackCallDroppedCause cause, string cancelReason = null)
		{
			DroppedCall = droppedCall;
			IsHighPriority = isHighPriority;
			Cause = cause;
			// CancelReason stays null unless the caller passes one.
			CancelReason = cancelReason;
		}
		
		public ITrackCall DroppedCall
		{
			get;
			private set;
		}
		
		public TrackCallDroppedCause Cause 
		{
			get;
			private set;
		}
		
		public string CancelReason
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
