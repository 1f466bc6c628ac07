/*
 * Reports the "stutter_last_60_seconds" metric, adding session id and stutter rate to the
 * dictionary from its base class.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricStutterLast60Seconds : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricStutterLast60Seconds()
		{
		}
		
		public override string Metric
		{
			get { return "stutter_last_60_seconds"; }
		}

		public string SessionId { get;  set; }

		public string StutterRate { get;  set; }
		
		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// Indexer writes replace any same-named base keys, and unset properties become null
			// values.
			json["sessionId"] = SessionId;
			json["stutterRate"] = StutterRate;
			return json;
		}
	}
}
