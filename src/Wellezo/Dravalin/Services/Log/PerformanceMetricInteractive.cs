/*
 * Reports the "interactive" metric, adding nothing to its base class's data.
 */
namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricInteractive : PerformanceMetricWithLoadTime
	{
		public PerformanceMetricInteractive()
		{
		}
		
		public override string Metric
		{
			get { return "interactive"; }
		}
	}
}
