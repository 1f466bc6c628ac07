/*
 * Reports the "stutter_game_action" metric: ToJson extends the base class dictionary with the game
 * action id, session id and stutter rate.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricStutterGameAction : PerformanceMetricWithDeviceInfo
	{
		public PerformanceMetricStutterGameAction()
		{
		}
		
		public override string Metric
		{
			get { return "stutter_game_action"; }
		}

		public string GameActionId { get;  set; }

		public string SessionId { get;  set; }

		public string StutterRate { get;  set; }
		
		public override Dictionary<string, object> ToJson()
		{
			Dictionary<string,object> json = base.ToJson();
			// Indexer writes overwrite any same-named base keys rather than throwing.
			json["gameActionId"] = GameActionId;
			json["sessionId"] = SessionId;
			json["stutterRate"] = StutterRate;
			return json;
		}
	}
}
