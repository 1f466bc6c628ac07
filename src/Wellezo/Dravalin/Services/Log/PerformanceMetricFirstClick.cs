/*
 * Reports the "first_click" metric, adding nothing to its base class's data.
 */
namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricFirstClick : PerformanceMetricWithLoadTime
	{
		public PerformanceMetricFirstClick()
		{
		}
		
		public override string Metric
		{
			get { return "first_click"; }
		}
	}
}
