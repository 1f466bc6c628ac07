/*
 * Reports the "level_up" metric by implementing IPerformanceMetric directly, so its JSON holds
 * only the levelId key, which is null if never set.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricLevelUp : IPerformanceMetric
	{
		public PerformanceMetricLevelUp()
		{
		}
		
		public string Metric
		{
			get { return "level_up"; }
		}
		
		public string LevelId { get; set; }
		
		public Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = new Dictionary<string,object>();
			json.Add("levelId", LevelId);
			return json;
		}
	}
}
