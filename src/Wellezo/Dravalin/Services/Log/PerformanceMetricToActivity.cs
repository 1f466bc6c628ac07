/*
 * Reports the "to_activity" metric: ToJson extends the base class dictionary with frame times,
 * defcon, game action id, memory usage and session id.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricToActivity : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricToActivity()
		{
		}
		
		public override string Metric
		{
			get { return "to_activity"; }
		}
		
		public string AvgFrameTime{ get; set; }

		public string Defcon {get; set;}
		
		public string GameActionId{ get; set; }

		public string MaxFrameTime{ get; set; }

		public string MemUsage{ get; set; }

		public string SessionId{ get; set; }
		
		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// Unlike the last-60-seconds metric, these keys carry no unit suffix (avgFrameTime,
			// not avgFrameTimeMS), so the two payloads use different key names.
			json["avgFrameTime"] = AvgFrameTime;
			json["defcon"] = Defcon;
			json["gameActionId"] = GameActionId;
			json["maxFrameTime"] = MaxFrameTime;
			json["memUsage"] = MemUsage;
			json["sessionId"] = SessionId;
			return json;
		}
	}
}
