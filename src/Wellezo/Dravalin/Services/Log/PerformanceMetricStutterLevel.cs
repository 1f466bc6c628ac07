/*
 * Reports the "stutter_level" metric, adding level, session and stutter rate keys to its base
 * class dictionary.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricStutterLevel : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricStutterLevel()
		{
		}
		
		public override string Metric
		{
			get { return "stutter_level"; }
		}
		
		public string LevelId { get;  set; }

		public string SessionId { get;  set; }

		public string StutterRate { get;  set; }
		
		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// Written by indexer, so a base key with the same name is replaced, and unset values
			// are sent as null.
			json["levelId"] = LevelId;
			json["sessionId"] = SessionId;
			json["stutterRate"] = StutterRate;
			return json;
		}
	}
}
