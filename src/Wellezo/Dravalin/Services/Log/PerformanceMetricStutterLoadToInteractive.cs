/*
 * Reports the "stutter_load_to_interactive" metric, adding session id and stutter rate to its base
 * class dictionary.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricStutterLoadToInteractive : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricStutterLoadToInteractive()
		{
		}
		
		public override string Metric
		{
			get { return "stutter_load_to_interactive"; }
		}

		public string SessionId { get;  set; }

		public string StutterRate { get;  set; }
		
		public override Dictionary<string, object> ToJson()
		{
			// Indexer writes replace same-named base keys instead of throwing, and leave nulls for
			// unset properties.
			Dictionary<string,object> json = base.ToJson();
			json["sessionId"] = SessionId;
			json["stutterRate"] = StutterRate;
			return json;
		}
	}
}
