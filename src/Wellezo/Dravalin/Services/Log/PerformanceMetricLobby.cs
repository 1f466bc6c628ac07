/*
 * Reports the "lobby" metric with only its base class's data.
 */
namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricLobby : PerformanceMetricWithLoadTime
	{
		public PerformanceMetricLobby()
		{
		}
		
		public override string Metric
		{
			get { return "lobby"; }
		}
	}
}
