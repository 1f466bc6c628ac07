/*
 * Reports the "load_to_interactive" metric, adding nothing to its base class's data.
 */
namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricLoadToInteractive : PerformanceMetricWithLoadTime
	{
		public PerformanceMetricLoadToInteractive()
		{
		}
		
		public override string Metric
		{
			get { return "load_to_interactive"; }
		}
	}
}
