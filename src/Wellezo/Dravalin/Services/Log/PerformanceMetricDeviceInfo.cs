/*
 * Reports the "device_info" metric with only what its device-info base class supplies.
 */
namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricDeviceInfo : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricDeviceInfo()
		{
		}
		
		public override string Metric
		{
			get { return "device_info"; }
		}
	}
}
