using System;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Track call event args.
	/// </summary>
	public class TrackCallEventArgs : EventArgs
	{
		/// <summary>
		/// Wraps a single call for per-call events.
		/// </summary>
		public TrackCallEventArgs(ITrackCall trackCall)
		{
			TrackCall = trackCall;
		}
		
		public ITrackCall TrackCall
		{
			get; 
			private set;
		}
	}
}
