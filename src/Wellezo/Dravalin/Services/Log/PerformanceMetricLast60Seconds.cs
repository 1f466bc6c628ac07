/*
 * Reports the "last_60_seconds" metric: ToJson takes the dictionary built by the base class and
 * sets five more string keys on it.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricLast60Seconds : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricLast60Seconds()
		{
		}
		
		public override string Metric
		{
			get { return "last_60_seconds"; }
		}
		
		public string AvgFrameTimeMS { get; set; }
		
		public string Defcon { get; set; }
		
		public string MaxFrameTimeMS { get; set; }
		
		public string MemUsageMB { get; set; }
		
		public string SessionId { get; set; }

		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// These use indexer assignment rather than Add, so a key the base class already wrote
			// is overwritten instead of throwing. Properties that were never set go out as null
			// values.
			json["avgFrameTimeMS"] = AvgFrameTimeMS;
			json["defcon"] = Defcon;
			json["maxFrameTimeMS"] = MaxFrameTimeMS;
			json["memUsageMB"] = MemUsageMB;
			json["sessionId"] = SessionId;
			return json;
		}
	}
}
