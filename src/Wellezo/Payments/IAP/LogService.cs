using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.ZLogger;
using Wellezo.Core.Net;
using Wellezo.Core.JsonUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Payments.IAP
{
    // Logging with data related to telemetry
    internal class LogService
    {
        // Resource Prefix
        private const string logResource = "/log/v1/app/{0}/levels";

        // Log level constant
        private const string DEBUG = "debug";

        // Log level constant
        private const string INFO = "info";

        // Log level constant
        private const string WARN = "warn";

        // Log level constant
        private const string ERROR = "error";

        // Log level constant
        private const string FATAL = "fatal";

        // Instance of service client
        private IServiceClient serviceClient;

        // Settings for inapppurchase
        private InAppPurchaseSettings settings;

        // Holds the Wellezo App ID
        private string wellezoAppId;

        // Holds the data for logging, can be used as a buffer
        private List<Dictionary<string, object>> dataList;

        // Holds the time of the last log flush operation
        private DateTime lastFlushTime;

        // Custom coroutines object required to run any long running task
        private Coroutines coroutines;

        // Constructor
        private LogService(IServiceClient serviceClient, Coroutines coroutines, InAppPurchaseSettings settings)
        {
            this.serviceClient = serviceClient;
            this.settings = settings;
            this.dataList = new List<Dictionary<string, object>>();
            this.lastFlushTime = DateTime.Now;
            this.coroutines = coroutines;
        }

        // Member variable that holds the object meant for logging debug messages
        private static Logger logger = new Logger(typeof(LogService));

        // instance of log service
        private static LogService logService;

        // Initialize internal LogService
        public static void Initialize(IServiceClient serviceClient, Coroutines coroutines, InAppPurchaseSettings settings)
        {
            logService = new LogService(serviceClient, coroutines, settings);
        }

        // Private generic logging method
        private IEnumerator Log(string level, Dictionary<string, object> data)
        {
            // Sets "level" on the caller's dictionary in place, so that dictionary must not be
            // reused for another level.
            data["level"] = level;
            dataList.Add(data);

            // Check and flush on certain conditions
            TimeSpan lastFlushInterval = DateTime.Now.Subtract(lastFlushTime);
            // Error and fatal entries flush at once. Other entries flush when batching is off,
            // when the buffer holds more than LogBatchSize entries, or when LogFlushTimer has
            // passed since the last flush. For example, with a batch size of 10, the 11th entry
            // triggers the flush.
            if ((ERROR == level || FATAL == level) || !settings.LogBatchMode || dataList.Count > settings.LogBatchSize || lastFlushInterval.CompareTo(settings.LogFlushTimer) > 0)
            {
                yield return FlushAll();
            }
        }

        // Debug message that is sent to the log end point
        public static void Debug(Dictionary<string, object> data)
        {
            // Calls made before Initialize are dropped silently and are not buffered.
            if (IsInitialized())
            {
                logService.coroutines.Begin( logService.Log(DEBUG, data));
            }
        }

        // Info message that is sent to the log endpoint
        public static void Info(Dictionary<string, object> data)
        {
            if (IsInitialized())
            {
                logService.coroutines.Begin(logService.Log(INFO, data));
            }
        }

        // Warning message that is sent to the log endpoint
        public static void Warn(Dictionary<string, object> data)
        {
            if (IsInitialized())
            {
                logService.coroutines.Begin( logService.Log(WARN, data));
            }
        }

        // Error message that is sent to the log endpoint
        public static void Error(Dictionary<string, object> data)
        {
            if (IsInitialized())
            {
                logService.coroutines.Begin(logService.Log(ERROR, data));
            }
        }

        // Fatal message that is sent to the log endpoint
        public static void Fatal(Dictionary<string, object> data)
        {
            if (IsInitialized())
            {
                logService.coroutines.Begin( logService.Log(FATAL, data));
            }
        }

        // Check whether log service is initialized or not
        private static bool IsInitialized()
        {
            if(logService == null)
            {
                return false;
            }
            return true;
        }

        // Flush all log entries, Start as a separate cooroutine
        public static IEnumerator FlushAll()
        {
            // logService is used without a null check, so this must only be called after
            // Initialize.
            yield return logService.FlushInternal();
        }

        // Flush the buffered data to API
        private IEnumerator FlushInternal()
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            // The buffer is copied and cleared before the request is sent, so entries logged while
            // the request runs go into the next batch. Entries from a failed send are not resent.
            request["data"] = new List<Dictionary<string, object>>(dataList);
            dataList.Clear();
            lastFlushTime = DateTime.Now;
            yield return serviceClient.RequestJson(String.Format(logResource, settings.WellezoAppId), WebMethod.Post, request);
        }
    }
}
