using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Result of deferred track service call.
	/// </summary>
	public class DeferredTrackResult : Result
	{
		/// <summary>
		/// Gets the batch key.
		/// Batch key will be null if operation did not succeed.
		/// </summary>
		public string BatchKey
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.DeferredTrackResult"/> class.
		/// </summary>
		/// <param name='batchKey'>
		/// Batch key that should be send in later in Flush call.
		/// </param>
		public DeferredTrackResult(string batchKey)
		{
			BatchKey = batchKey;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Dravalin.Services.Track.DeferredTrackResult"/> class.
		/// </summary>
		/// <param name="error"> Error Info</param>
		public DeferredTrackResult(ErrorInfo error) : base(error)
		{
		}
	}
}
