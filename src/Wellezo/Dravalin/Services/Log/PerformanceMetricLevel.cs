/*
 * Reports the "level" metric, adding level id and sequence keys to the dictionary built by its
 * base class.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricLevel : PerformanceMetricWithLoadTime
	{
		public PerformanceMetricLevel()
		{
		}
		
		public override string Metric
		{
			get { return "level"; }
		}
		
		public string LevelId { get; set; }

		public string Sequence { get; set; }
		
		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// Set by indexer, so these replace any same-named base keys; each value is null when
			// unset.
			json["levelId"] = LevelId;
			json["sequence"] = Sequence;
			return json;
		}
	}
}
