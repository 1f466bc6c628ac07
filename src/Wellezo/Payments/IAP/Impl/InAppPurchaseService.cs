/*
 * Calls the backend for the purchase flow. Screen sends a signed risk-check request to a separate
 * risk endpoint, GetProducts fetches product details, Validate posts a completed transaction,
 * Failed reports a failed one, and GetTransactionHistory pages through past transactions. Each
 * method is a coroutine that yields the pending Task and then writes the parsed JSON into the
 * caller's Ref; the service-client calls throw when the result is not successful. Validate, Failed
 * and the history call go to a service path chosen by environment, while products use a fixed
 * prefix. Device details are built once and reused for every request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.ZLogger;
using Wellezo.Dravalin.Services.Common;
using Json = Wellezo.Core.JsonUtil.Json;
using System.Security.Cryptography;

using Wellezo.Core.Util;

namespace Wellezo.Payments.IAP.Impl
{
    public class InAppPurchaseService : IInAppPurchaseService
    {
        private readonly Logger logger = new Logger(typeof(InAppPurchaseService));
        private IServiceClient serviceClient;
        private readonly ServicesSettings servicesSettings;
        private readonly InAppPurchaseSettings inAppPurchaseSettings;
        private readonly IDeviceInfoDetector deviceInfoDetector;
        private readonly IWebClient webClient;

        private string RiskServiceURL = "https://risk.payments.example/risk/riskservice/riskservice";
        private string RiskClient = "dravalin";
        private string RiskKey = "RISK_SERVICE_KEY";
        /// <summary>
        /// Handed unchanged to the risk request's Timeout property.
        /// </summary>
        private int RiskTimeout = 3;

        private string ProductsResource = "/v3/products";
        private string TransactionsResource = "/v3/transactions";
        private string FailedTransactionResource = "/v3/failed_transactions";

        public InAppPurchaseService(IWebClient webClient, IServiceClient serviceClient, ServicesSettings servicesSettings,
                                    InAppPurchaseSettings inAppPurchaseSettings, IDeviceInfoDetector deviceInfoDetector)
        {
            this.serviceClient = serviceClient;
            this.servicesSettings = servicesSettings;
            this.inAppPurchaseSettings = inAppPurchaseSettings;
            this.deviceInfoDetector = deviceInfoDetector;
            this.webClient = webClient;
        }

        /// <summary>
        /// Development adds the developer namespace, so namespace "ns1" gives "iap-dev/ns1". Any
        /// environment value not listed maps to "iap". Resource paths are appended to this name,
        /// giving for example "iap-staging/v3/transactions".
        /// </summary>
        public String ServiceName
        {
            get
            {
                switch (inAppPurchaseSettings.Environment)
                {
                    case Environment.Development:
                        return "iap-dev/" + inAppPurchaseSettings.DeveloperNamespace;
                    case Environment.Staging:
                        return "iap-staging";
                    case Environment.Smoke:
                        return "iap-smoke";
                    default:
                        return "iap";
                }
            }
        }


        private Dictionary<string, string> deviceDict;

        /// <summary>
        /// Built lazily on first use and then cached for this object's lifetime, so every later
        /// request sends the same device and version values.
        /// </summary>
        private Dictionary<string, string> DeviceDict
        {
            get
            {
                if (deviceDict == null)
                {
                    deviceDict = GetDevice();
                }    
                return deviceDict;
            }
        }

        /// <summary>
        /// Leaves response.Value untouched when the reply text is missing or empty, and sets it to
        /// null when the text is not a JSON object, so callers should initialize it and check it
        /// for null. No success flag is checked; any non-empty reply text is parsed.
        /// </summary>
        public IEnumerator Screen(PurchasableItem item, Ref<Dictionary<string, object>> response)
        {
            Dictionary<string, object> args = new Dictionary<string, object> {
                { "sn_id", (int)serviceClient.Session.Snid },
                { "uid", serviceClient.Session.Zid },
                { "game_id", servicesSettings.WellezoAppId },
                { "amount_usd", item.PriceAmount }
            };
            // On platforms other than iPhone and Android no provider_id is added, and the request
            // is sent without it.
            switch (UnityEngine.Application.platform)
            {
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                {
                    args.Add("provider_id", 402); // iOS
                    break;
                }
                case UnityEngine.RuntimePlatform.Android:
                {
                    if (Device.IsAmazon())
                    {
                        args.Add("provider_id", 102); // Amazon
                    }
                    else
                    {
                        args.Add("provider_id", 27);  // Android
                    }
                    break;
                }
            }

            // The options are signed versions of the transaction, this ensures that they can't be tampered with

            // Make a signed message of the payload options for the risk service
            string json = Json.Serialize(args);
            byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
            string base64Json = Convert.ToBase64String(jsonBytes);
            // Makes URL-safe base64 without padding: '+' becomes '-', '/' becomes '_', and
            // trailing '=' are dropped, so base64 "ab+/cw==" is sent as "ab-_cw".
            string message = base64Json.Replace("+", "-").Replace("/", "_").Replace("=", string.Empty);

            // Make a hash signature of the message with the same key as the service
            byte[] keyBytes = Encoding.UTF8.GetBytes(RiskKey);
            using (HMACSHA1 hmac = new HMACSHA1(keyBytes))
            {
                // Create a URL with the headers for the client/signature
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                // HMAC-SHA1 is computed over the already encoded message string, not the raw JSON
                // bytes, so the sig value matches the msg value exactly as it appears in the
                // query.
                byte[] signatureHash = hmac.ComputeHash(messageBytes);
                // The signature is encoded the same URL-safe way, so it can sit in the query
                // string without escaping.
                string signature = Convert.ToBase64String(signatureHash).Replace("+", "-").Replace("/", "_").Replace("=", string.Empty);
                string queryString = "?msg=" + message + "&sig=" + signature + "&client=" + RiskClient;
                string riskAPI = RiskServiceURL + queryString;

                IWebRequest request = webClient.CreateRequest (WebMethod.Get, riskAPI, null);
                request.Timeout = RiskTimeout;

                // Grab the result and return it on the Ref Param   
                Task<WebResult> sendTask = request.Send ();
                // The coroutine is expected to resume here only once the Task has completed, so
                // Result is read only after that point.
                yield return sendTask;

                // A result with no Response object is treated the same as an empty reply.
                string strResponse = sendTask.Result.Response == null ? null : sendTask.Result.Response.Text;

                // Check the result, could be empty!    
                if (string.IsNullOrEmpty (strResponse)) {
                    yield break;
                }

                // Attempt to do the deserialize        
                response.Value = Json.Deserialize (strResponse) as Dictionary<string, object>;
            }
        }

        public IEnumerator GetProducts(List<string> productIds, Ref<Dictionary<string, object>> response)
        {
            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "product_ids", productIds },
                { "locale", inAppPurchaseSettings.Locale },
                { "currency", inAppPurchaseSettings.Currency },
                { "device", DeviceDict }
            };

            // Products use the fixed "meco" prefix, giving "meco/v3/products" in every
            // environment, rather than ServiceName.
            Task<ServiceClientResult<Dictionary<string, object>>> getProductsTask = serviceClient.RequestJson( "meco" + ProductsResource, WebMethod.Get, args);
            yield return getProductsTask;

            if (getProductsTask.Result.IsSuccessful)
            {
                response.Value = getProductsTask.Result.ResponseValue;
            }
            else
            {
                // Throwing inside the enumerator ends it and surfaces in whatever runs this
                // coroutine; response.Value stays unset.
                throw new Exception("Error occurred while getting products: " + getProductsTask.Result.ErrorInfo);
            }
        }

        public IEnumerator Validate(Transaction transaction, Ref<Dictionary<string, object>> response)
        {
            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "request_id", transaction.RequestId},
                { "game_sku_id", transaction.PurchasableItem.GameSkuId },
                { "product_id", transaction.PurchasableItem.ProductId },
                { "transaction_identifier", transaction.TransactionId },
                { "localized_amount", transaction.PurchasableItem.PriceAmount },
                { "localized_currency", transaction.PurchasableItem.Currency },
                { "receipt_data", transaction.ReceiptData },
                { "transaction_date", transaction.Date },
                { "device", DeviceDict },
                { "metadata", transaction.Metadata },
                { "client_id", (int) deviceInfoDetector.ClientId }
            };

            // Store-specific receipt fields are added by runtime type. A transaction of any other
            // type sends only the common fields.
            GooglePlayTransaction googlePlayTransaction = transaction as GooglePlayTransaction;
            if (googlePlayTransaction != null)
            {
                args.Add("receipt_signature", googlePlayTransaction.Signature);
            }

            AmazonTransaction amazonTransaction = transaction as AmazonTransaction;
            if (amazonTransaction != null)
            {
                args.Add("receipt_user_id", amazonTransaction.UserId);
                args.Add("sandbox", amazonTransaction.Sandbox);
            }

            Task<ServiceClientResult<Dictionary<string, object>>> createTransactionTask = serviceClient.RequestJson(ServiceName + TransactionsResource, WebMethod.Post, args);
            yield return createTransactionTask;

            if (createTransactionTask.Result.IsSuccessful)
            {
                response.Value = createTransactionTask.Result.ResponseValue;
            }
            else
            {
                throw new Exception("Error occurred while validating.  " + createTransactionTask.Result.ErrorInfo);
            }
        }

        public IEnumerator Failed(Transaction transaction)
        {
            Dictionary<string, object> args = new Dictionary<string, object>();

            // PurchasableItem may be null here; in that case the SKU and product id keys are
            // omitted rather than sent as null.
            if(transaction.PurchasableItem != null)
            {
                args.Add("game_sku_id", transaction.PurchasableItem.GameSkuId);
                args.Add("product_id", transaction.PurchasableItem.ProductId);
            }

            args.Add("transaction_identifier", transaction.TransactionId);
            args.Add("receipt_data", transaction.ReceiptData);
            args.Add("transaction_date", transaction.Date);
            args.Add("device", DeviceDict);
            // The transaction's Status is sent as the error code.
            args.Add("error_code", transaction.Status);
            args.Add("error_message", transaction.ErrorMessage);

            GooglePlayTransaction googlePlayTransaction = transaction as GooglePlayTransaction;
            if (googlePlayTransaction != null)
            {
                args.Add("receipt_signature", googlePlayTransaction.Signature);
            }

            Task<ServiceClientResult<Dictionary<string, object>>> task = serviceClient.RequestJson(ServiceName + FailedTransactionResource, WebMethod.Post, args);
            yield return task;

            if (!task.Result.IsSuccessful)
            {
                throw new Exception("Error occurred while reporting failed transaction: " + task.Result.ErrorInfo);
            }
        }

        public IEnumerator GetTransactionHistory(int page, int perPage, Ref<Dictionary<string, object>> transactionHistoryRef)
        {
            // Page is raised to at least 1. perPage outside 0 to 100 becomes 100, so -5 and 250
            // both send 100, while 0 is passed through unchanged.
            if (page <= 0)
            {
                page = 1;
            }

            if (perPage < 0 || perPage > 100)
            {
                perPage = 100;
            }

            Dictionary<string, object> args = new Dictionary<string, object>
            {
                { "page", page },
                { "per_page", perPage }
            };

            // Uses the same resource as Validate, read with GET instead of POST.
            Task<ServiceClientResult<Dictionary<string, object>>> task = serviceClient.RequestJson(ServiceName + TransactionsResource, WebMethod.Get, args);
            yield return task;

            if (task.Result.IsSuccessful)
            {
                transactionHistoryRef.Value = task.Result.ResponseValue;
            }
            else
            {
                throw new Exception("Error occurred while getting transaction history.  " + task.Result.ErrorInfo);
            }
        }

        /// <summary>
        /// Called once through DeviceDict. Os and FormFactor are sent as their ToString text.
        /// </summary>
        private Dictionary<string, string> GetDevice()
        {
            return new Dictionary<string, string> {
                { "device_id", Device.DeviceId },
                { "os", Device.Os.ToString() },
                { "os_version", Device.OsVersion },
                { "form_factor", Device.FormFactor.ToString() },
                { "manufacturer", Device.Manufacturer },
                { "model", Device.Model },
                { "game_version", inAppPurchaseSettings.GameVersion },
                { "api_version", inAppPurchaseSettings.ApiVersion }
            };
        }
    }
}
