/*
 * Assembles the log service: a raw LogService built from the shared client, settings and device
 * info detector is wrapped in a BatchedLogService driven by the heartbeat. That wrapper takes one
 * batcher settings object for log entries and another for performance metrics.
 */
using UnityEngine;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Log
{
	public class LogServicePackage : ILogServicePackage
	{
		public LogServicePackage(IServicesCommonPackage servicesCommon, IHeartBeat heartBeat, IDeviceInfoDetector deviceInfoDetector)
		{
			// Both settings get the same arguments but are kept as separate objects.
			this.LogBatcherSettings = new BatcherSettings(
				int.MaxValue,
				int.MaxValue,
				int.MaxValue,
				5f,
				3
				);
			this.PerformanceBatcherSettings = new BatcherSettings(
				int.MaxValue,
				int.MaxValue,
				int.MaxValue,
				5f,
				3
				);
			LogService rawLogService = new LogService(servicesCommon.Client, servicesCommon.Settings, deviceInfoDetector);
			this.Service = new BatchedLogService(rawLogService, heartBeat, this.LogBatcherSettings, this.PerformanceBatcherSettings);
		}
		
		public ILogService Service 
		{
			get;
			private set;
		}
		
		public BatcherSettings LogBatcherSettings
		{
			get;
			private set;
		}
		
		public BatcherSettings PerformanceBatcherSettings
		{
			get;
			private set;
		}
	}
}
