using System.Collections.Generic;
using Wellezo.Core.Util;
namespace Wellezo.Dravalin.Services.Track 
{
    /// <summary>
    /// Result of Track call for multiple tracks.
    /// </summary>
    public class TrackMultiResult : Result
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.TrackMultiResult"/> class.
        /// </summary>
        /// <param name='callResults'>
        /// Call result returned by the server.
        /// </param>
        public TrackMultiResult(List<bool> callResults)
        {
            CallResults = callResults;
			// A success result is never retryable.
			IsRetryable = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.TrackMultiResult"/> class.
        /// </summary>
        /// <param name='error'>
        /// Error.
        /// </param>
        /// <param name="isRetryable"> is this error retryable?</param>
        public TrackMultiResult(ErrorInfo error, bool isRetryable) : base(error)
        {
			// Only error results can be marked retryable, and the caller decides whether they are.
			IsRetryable = isRetryable;
        }
        
        /// <summary>
		/// Call result returned by the server will be null if operation did not succeed.
        /// </summary>
        public List<bool> CallResults
        {
            get;
            private set;
        }
		
		/// <summary>
		/// Returns if this error is retryable.
		/// </summary>
		public bool IsRetryable 
		{
			get;
			private set;
		}
    }
}
