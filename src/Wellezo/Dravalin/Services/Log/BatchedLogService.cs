/*
 * Wraps another ILogService so that log entries and performance metrics are queued rather than
 * sent at once. Each public method adds to one of two Batchers and returns an already finished
 * success. The Batchers, driven by the heartbeat, later call RunLogJobs or RunPerformanceJobs,
 * which forward a copied list to the wrapped service and report the outcome through BatchCallback.
 * Callers therefore never see the real server result.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Log {

	public class BatchedLogService : ILogService {

		public BatchedLogService(ILogService service, IHeartBeat heartBeat, BatcherSettings logSettings = null, BatcherSettings performanceSettings = null) {
			// Null settings are replaced by the same fixed defaults for both batchers, so either
			// may be omitted independently.
			if(logSettings == null) {
				logSettings = new BatcherSettings(int.MaxValue, int.MaxValue, int.MaxValue, 5f, 3);
			}

			if(performanceSettings == null) {
				performanceSettings = new BatcherSettings(int.MaxValue, int.MaxValue, int.MaxValue, 5f, 3);
			}

			this.service = service;
			this.logBatcher = new Batcher<LogEntry>(heartBeat, RunLogJobs, logSettings);
			this.performanceBatcher = new Batcher<IPerformanceMetric>(heartBeat, RunPerformanceJobs, performanceSettings);
		}
		
		private static readonly Logger log = new Logger(typeof(BatchedLogService));

		private readonly ILogService service;
		private readonly Batcher<LogEntry> logBatcher;
		private readonly Batcher<IPerformanceMetric> performanceBatcher;

		/// <summary>
		/// The returned success only means the entry was queued; a later send failure is not
		/// reported back to this caller.
		/// </summary>
		public System.Threading.Tasks.Task<Result> Log(string level, Dictionary<string, string> entry) {
			logBatcher.Add(new LogEntry(level, entry));
			return System.Threading.Tasks.Task.FromResult(Result.Success());
		}

		public System.Threading.Tasks.Task<LogBatchResult> Log(IEnumerable<LogEntry> entries) {
			logBatcher.Add(entries);
			return CreateSuccessBatchResult(entries);
		}

		public System.Threading.Tasks.Task<Result> LogPerformance(IPerformanceMetric metric) {
			performanceBatcher.Add(metric);
			return System.Threading.Tasks.Task.FromResult(Result.Success());
		}

		public System.Threading.Tasks.Task<LogBatchResult> LogPerformance(IEnumerable<IPerformanceMetric> metrics) {
			performanceBatcher.Add(metrics);
			return CreateSuccessBatchResult(metrics);
		}
		
		/// <summary>
		/// Builds one Success per element, so the result count matches the input count; an empty
		/// collection yields an empty list.
		/// </summary>
		private System.Threading.Tasks.Task<LogBatchResult> CreateSuccessBatchResult(System.Collections.IEnumerable collection) {
			// We have to iterate because IEnumerable is not IEnumerable<T> in .NET 4.0 or below.
			var enumerator = collection.GetEnumerator();
			var resultList = new List<Result>(1);
			while(enumerator.MoveNext()) {
				resultList.Add(Result.Success());
			}			

			return System.Threading.Tasks.Task.FromResult(new LogBatchResult(resultList));
		}
		
		/// <summary>
		/// Called by logBatcher; the batcher's callback is invoked through BatchCallback once the
		/// wrapped service's task finishes.
		/// </summary>
		private void RunLogJobs(IEnumerable<LogEntry> jobs, Action<bool> callback) {
			// Convert to list to avoid reusing iterator.
			var jobList = new List<LogEntry>(jobs);
			service.Log(jobList).Callback(BatchCallback(callback));
		}

		private void RunPerformanceJobs(IEnumerable<IPerformanceMetric> jobs, Action<bool> callback) {
			// Convert to list to avoid reusing iterator.
			var jobList = new List<IPerformanceMetric>(jobs);
			service.LogPerformance(jobList).Callback(BatchCallback(callback));
		}

		/// <summary>
		/// Passes true only when the task ran to completion and its batch result is not successful;
		/// a faulted or canceled task, or a successful batch, passes false.
		/// </summary>
		private Action<System.Threading.Tasks.Task<LogBatchResult>> BatchCallback(Action<bool> callback) {
			return task => {
				if(!task.IsFaulted && !task.IsCanceled && !task.Result.IsSuccessful) {
					callback(true);
				} else {
					callback(false);
				}
			};
		}
		
	}
}
