/*
 * Carries the event data for a batch of plain track calls and its priority flag, both fixed at
 * construction. The calls are kept as the sequence reference that was passed in.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Track batch event args.
	/// </summary>
	public class TrackBatchEventArgs : EventArgs
	{
		public TrackBatchEventArgs(IEnumerable<ITrackCall> trackCalls, bool isHighPriority)
		{
			TrackCalls = trackCalls; 
			IsHighPriority = isHighPriority;
		}
		
		public IEnumerable<ITrackCall> TrackCalls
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
