using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Log
{
	/// <summary>
	/// Entrypoint to the DRAVALIN Logging service.
	/// </summary>
	public class LogService : ILogService
	{
		IServiceClient serviceClient;
		ServicesSettings settings;
		IDeviceInfoDetector deviceInfoDetector;
		
		public LogService(IServiceClient serviceClient, ServicesSettings settings, IDeviceInfoDetector deviceInfoDetector)
		{
			this.serviceClient = serviceClient;
			this.settings = settings;
			this.deviceInfoDetector = deviceInfoDetector;
		}
		
		/// <inheritdoc/>
		public Task<Result> Log(string level, Dictionary<string, string> entry)
		{
			string serviceUri = string.Format("log/v1/app/{0}/level/{1}", settings.WellezoAppId, level);
			Dictionary<string, object> payload = ToJson(entry);
			
			// Send request to server.
			Task<ServiceClientResult<Dictionary<string, object>>> requestTask = serviceClient.RequestJson(serviceUri, WebMethod.Post, payload);
			
			// Grab error info if present and use it to construct error message on failure.
			return requestTask.CallbackAndForwardErrors<ServiceClientResult<Dictionary<string,object>>, Result>(
				(Task<ServiceClientResult<Dictionary<string,object>>> task) => 
				{
					return GetResultFromJson(task.Result);
				});
		}
		
		/// <inheritdoc/>
		public Task<LogBatchResult> Log(IEnumerable<LogEntry> entries)
		{
			// A fresh enumerator is taken here and another one by the foreach, so a one-shot
			// sequence would lose its first element. An empty batch completes at once with no
			// results and sends no request.
			if(!entries.GetEnumerator().MoveNext())
			{
				return Task.FromResult(new LogBatchResult(new List<Result>(0)));
			}
			
			string serviceUri = string.Format("log/v1/app/{0}/levels", settings.WellezoAppId);
			// The batch is sent in one request; each element is the entry's fields plus its
			// "level" key.
			List<object> data = new List<object>(1);
			foreach (var log in entries)
			{
				Dictionary<string, object> json = ToJson(log.Entry);
				// Set after copying the entry, so an entry field named "level" is replaced by the
				// log level.
				json["level"] = log.Level;
				data.Add(json);
			}
			Dictionary<string, object> payload = new Dictionary<string, object>()
			{
				{ "data", data }
			};
			
			// Send request to server.
			Task<ServiceClientResult<Dictionary<string, object>>> requestTask = serviceClient.RequestJson(serviceUri, WebMethod.Post, payload);
			
			// Grab error info if present and use it to construct error message on failure.
			return requestTask.CallbackAndForwardErrors<ServiceClientResult<Dictionary<string, object>>, LogBatchResult>(
				(Task<ServiceClientResult<Dictionary<string, object>>> task) =>
				{
					return GetBatchResultFromJson(task.Result);
				});
		}
		
		/// <inheritdoc/>
		public Task<Result> LogPerformance(IPerformanceMetric metric)
		{
			// Zero stands in for the network id when there is no user auth, so the path is always
			// well formed.
			int snid = (int)(serviceClient.HasUserAuth ? serviceClient.Session.Snid : 0);
			string serviceUri = string.Format("log/v1/app/{0}/perf/sn/{1}/client/{2}/metric/{3}",
				settings.WellezoAppId,
				snid,
				(int)deviceInfoDetector.ClientId,
				metric.Metric);
			Dictionary<string, object> payload = metric.ToJson();
			
			// Send request to server.
			// NOTE: No way to use params to send anything so everything needs to be in the body.
			Task<ServiceClientResult<Dictionary<string, object>>> requestTask = serviceClient.RequestJson(serviceUri, WebMethod.Post, payload);
			
			// Grab error info if present and use it to construct error message on failure.
			return requestTask.CallbackAndForwardErrors<ServiceClientResult<Dictionary<string, object>>, Result>(
				(Task<ServiceClientResult<Dictionary<string, object>>> task) =>
				{
					return GetResultFromJson(task.Result);
				});
		}
		
		/// <inheritdoc/>
		public Task<LogBatchResult> LogPerformance(IEnumerable<IPerformanceMetric> metrics)
		{
			if(!metrics.GetEnumerator().MoveNext())
			{
				return Task.FromResult(new LogBatchResult(new List<Result>(0)));
			}
			
			// This checks Session for null, while the single-metric overload checks HasUserAuth,
			// so the two can put different ids in the path.
			int snid = (int)(serviceClient.Session == null ? 0 : serviceClient.Session.Snid);
			string serviceUri = string.Format("log/v1/app/{0}/perf/sn/{1}/client/{2}/metrics",
				settings.WellezoAppId,
				snid,
				(int)deviceInfoDetector.ClientId);
			
			List<object> data = new List<object>(1);
			foreach (var metric in metrics)
			{
				Dictionary<string, object> json = metric.ToJson();
				// Written last, so a metric field named "metric" is replaced by the metric name.
				json["metric"] = metric.Metric;
				data.Add(json);
			}
			Dictionary<string, object> payload = new Dictionary<string, object>()
			{
				{ "data", data }
			};
			
			// Send request to server.
			Task<ServiceClientResult<Dictionary<string, object>>> requestTask = serviceClient.RequestJson(serviceUri, WebMethod.Post, payload);
			
			// Grab error info if present and use it to construct error message on failure.
			return requestTask.CallbackAndForwardErrors<ServiceClientResult<Dictionary<string,object>>, LogBatchResult>(
				(Task<ServiceClientResult<Dictionary<string,object>>> task) =>
				{
					return GetBatchResultFromJson(task.Result);
				});
		}
		
		/// <summary>
		/// Widens string values to object for the JSON serializer; a null dictionary throws.
		/// </summary>
		private Dictionary<string, object> ToJson(Dictionary<string, string> dict)
		{
			Dictionary<string, object> ret = new Dictionary<string, object>(dict.Count);
			foreach (var entry in dict)
			{
				ret[entry.Key] = entry.Value;
			}
			return ret;
		}
		
		private Result GetResultFromJson(ServiceClientResult<Dictionary<string,object>> result)
		{
			if (result.IsSuccessful)
			{
				// In success cases we don't check json (since there is nothing we do with it).
				return Result.Success();
			}
			
			// Check for error information in response.
			Dictionary<string, object> json = Json.Deserialize(result.Response.Text) as Dictionary<string, object>;
			if (json != null)
			{
				// Throws if the error body parses but has no "error_data" dictionary.
				return Result.Error(null, FormatError(json.GetDictionaryOrThrow("error_data")), result.ErrorInfo);
			}
			else
			{
				// This should not occur.
				return Result.Error(null, "Internal error.", result.ErrorInfo);
			}	
		}
		
		private LogBatchResult GetBatchResultFromJson(ServiceClientResult<Dictionary<string, object>> result)
		{
			// NOTE: We do not use Result.FailIfOperationFailed() because the response is different.
			if (!result.IsSuccessful)
			{
				if (result.ResponseValue != null)
				{
					// On failure the parsed response itself is passed to FormatError as the error
					// data, not its "error_data" entry.
					return new LogBatchResult(FormatError(result.ResponseValue), result.ErrorInfo);
				}
				return new LogBatchResult("Internal error occurred.", result.ErrorInfo);
			}
			
			// Check for status codes.
			if (result.ResponseValue != null)
			{
				// Expects one "data" item per sent entry, in the same order, so results line up
				// with inputs by index.
				List<Dictionary<string, object>> responses = result.ResponseValue.GetListOrThrow<Dictionary<string, object>>("data");
				List<Result> results = new List<Result>(responses.Count);
				foreach (var response in responses)
				{
					Result res;
					// A nonzero status code marks a per-entry failure, while the request as a
					// whole still succeeded.
					if (response.GetIntOrThrow("status_code") != 0)
					{
						// Log occurred but mapping failed.
						res = Result.Error(null, FormatError(response.GetDictionaryOrThrow("error_data")), null);
					}
					else
					{
						res = Result.Success();
					}
					results.Add(res);	
				}	
				return new LogBatchResult(results);
			}
			else
			{
				// This should not occur.
				return new LogBatchResult("Internal error.", result.ErrorInfo);
			}	
		}
		
		/// <summary>
		/// Formats the error response for human consumption. Helpful when debugging on devices or
		/// generally when the error should not be parsed by the source (i.e. displayed to user).
		/// </summary>
		/// <returns>
		/// Human readable error string.
		/// </returns>
		/// <param name='json'>
		/// Error response data.
		/// </param>
		private string FormatError(Dictionary<string, object> json)
		{
			return string.Format("Error: [ Category = {0}, Code = {1}, Details = {2}, Message = {3} ]", 
				json.GetString("category" , "<none>"),
				json.GetInt("code", 0),
				json.GetString("details", "<none>"),
				json.GetString("message", "<none>"));
		}
	}
}
