/*
 * Reports the "session_info" metric by implementing IPerformanceMetric directly. ToJson returns a
 * new dictionary with exactly two keys, networkConnection and resumeType, each null if its
 * property was never set.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricSessionInfo : IPerformanceMetric
	{
		public PerformanceMetricSessionInfo()
		{
		}
		
		public string Metric
		{
			get { return "session_info"; }
		}
		
		public string NetworkConnection { get; set; }

		public string ResumeType { get; set; }
		
		public Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = new Dictionary<string,object>();
			json.Add("networkConnection", NetworkConnection);
			json.Add("resumeType", ResumeType);
			return json;
		}
	}
}
