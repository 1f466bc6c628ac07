using Wellezo.Core.Util;


namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Result of Analytics Flow call for multiple tracks.
	/// </summary>
	public class AnalyticsFlowResult : Result
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Wellezo.Dravalin.Services.Track.AnalyticsFlowResult"/> class.
		/// </summary>
		/// <param name='analyticsFlow'>
		/// Analytics Flow result returned by the server.
		/// </param>
		/// <param name="isSandbox">IsSandbox result returned by the server.</param>
		public AnalyticsFlowResult (string analyticsFlow, bool isSandbox)
		{
			AnalyticsFlow = analyticsFlow;
			IsSandbox = isSandbox;
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="Wellezo.Dravalin.Services.Track.AnalyticsFlowResult"/> class.
		/// </summary>
		/// <param name='error'> Error.</param>
		public AnalyticsFlowResult (ErrorInfo error) : base(error)
		{
		}

		/// <summary>
		/// Call result returned by the server will be null if operation
		/// did not succeed.
		/// </summary>
		public string AnalyticsFlow {
			get;
			private set;
		}

		/// <summary>
		/// Call result returned by the server will be false if operation
		/// did not succeed.
		/// </summary>
		public bool IsSandbox {
			get;
			private set;
		}
	}
}
