/*
 * Reports the "network_perf" metric by implementing IPerformanceMetric directly. Its ToJson builds
 * a fresh dictionary from twelve string properties and includes no base class fields.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log
{
	public class PerformanceMetricNetworkPerf : IPerformanceMetric
	{
		public PerformanceMetricNetworkPerf()
		{
		}
		
		public string Metric
		{
			get { return "network_perf"; }
		}
		
		/// <summary>
		/// Every value is a string, so callers format times, lengths and statuses themselves before
		/// setting them.
		/// </summary>
		public string ConnTime { get; set; }
		
		public string ConnType { get; set; }
		
		public string DeviceModel { get; set; }
		
		public string DeviceType { get; set; }
		
		public string ReqContLength { get; set; }
		
		public string ReqHost { get; set; }
		
		public string ReqMethod { get; set; }
		
		public string ReqSendTime { get; set; }
		
		public string ReqUri { get; set; }
		
		public string ResCompressed { get; set; }
		
		public string ResContLength { get; set; }
		
		public string ResStatus { get; set; }
		
		public Dictionary<string, object> ToJson()
		{
			// A new dictionary is built on each call and every key literal is distinct, so Add
			// cannot hit a duplicate key. Each property is written even when null.
			Dictionary<string,object> json = new Dictionary<string,object>();
			json.Add("connTime", ConnTime);
			json.Add("connType", ConnType);
			json.Add("deviceModel", DeviceModel);
			json.Add("deviceType", DeviceType);
			json.Add("reqContLength", ReqContLength);
			json.Add("reqHost", ReqHost);
			json.Add("reqMethod", ReqMethod);
			json.Add("reqSendTime", ReqSendTime);
			json.Add("reqUri", ReqUri);
			json.Add("resCompressed", ResCompressed);
			json.Add("resContLength", ResContLength);
			json.Add("resStatus", ResStatus);
			return json;
		}
	}
}
