using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Settings of the purchase package. The game fills the ids and keys; the rest keep these
    /// defaults unless set.
    /// </summary>
    public class InAppPurchaseSettings
    {
        public InAppPurchaseSettings()
        {
            ApiVersion = "3";
            LogBatchMode = true;
            LogBatchSize = 10;
            LogFlushTimer = TimeSpan.FromSeconds(60);
            TransactionMaxRetries = 3;
            TransactionRetryInitialDelay = 5f;
            TransactionRetryInterval = 30f;
        }

        public string GameCode { get; set; }

        public string WellezoAppId { get; set; }

        /// <summary>
        /// Name of the game object that receives the native store's callbacks.
        /// </summary>
        public string CallbackGameObjectName { get; set; }

        /// <summary>
        /// Key of the HMAC digest that signs the downloaded catalog.
        /// </summary>
        public string ClientSharedKey { get; set; }

        public string GooglePublicKey { get; set; }

        public string Locale { get; set; }

        public string Currency { get; set; }

        public string GameVersion { get; set; }

        public string ApiVersion { get; set; }

        /// <summary>
        /// A play test uses the simulation store instead of the device's store.
        /// </summary>
        public bool IsPlayTest { get; set; }

        /// <summary>
        /// Environment of the purchase services; Development goes to DeveloperNamespace.
        /// </summary>
        public Environment Environment { get; set; }

        public string DeveloperNamespace { get; set; }

        /// <summary>
        /// Environment of the catalog content; outside Production a misconfigured catalog throws.
        /// </summary>
        public Environment ContentEnvironment { get; set; }

        public bool LogBatchMode { get; set; }

        public int LogBatchSize { get; set; }

        public TimeSpan LogFlushTimer { get; set; }

        public int TransactionMaxRetries { get; set; }

        /// <summary>
        /// Seconds before the transaction queue first retries, and between its later passes.
        /// </summary>
        public float TransactionRetryInitialDelay { get; set; }

        public float TransactionRetryInterval { get; set; }
    }
}
