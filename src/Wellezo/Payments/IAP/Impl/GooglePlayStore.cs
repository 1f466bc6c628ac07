using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Util;
using UnityEngine;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Talks to the Java billing service of the Play store through JNI; its answers come back
    /// asynchronously through the On...Callback methods on the named callback game object.
    /// </summary>
    public class GooglePlayStore : IStore
    {
        /// <summary>
        /// The store's answer code for a purchase the user backed out of.
        /// </summary>
        private const int ResponseUserCanceled = 1;

        private InAppPurchase inAppPurchase;
        private ITransactionQueue transactionQueue;
        private Coroutines coroutines;
        private TransactionFactory transactionFactory;
        private PurchaseRequests purchaseRequests;
        private AndroidJavaObject billingService;
        /// <summary>
        /// Replaced at each Initialize call; this first instance only keeps the field non-null.
        /// </summary>
        private WaitForNotify initWaitForNotify = new WaitForNotify();
        private WaitForNotify productsWaitForNotify = new WaitForNotify();
        private string productsResponse;
        private bool billingSupported;
        private bool restoring;
        private PurchaseRequest lastRequest;

        public GooglePlayStore(InAppPurchase inAppPurchase,
            InAppPurchaseSettings settings,
            ITransactionQueue transactionQueue,
            Coroutines coroutines,
            TransactionFactory transactionFactory,
            PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.transactionQueue = transactionQueue;
            this.coroutines = coroutines;
            this.transactionFactory = transactionFactory;
            this.purchaseRequests = purchaseRequests;
            billingService = new AndroidJavaObject(
                "com.wellezo.payments.GooglePlayBillingService",
                settings.CallbackGameObjectName);
        }

        /// <summary>
        /// Binding only starts the billing setup; whether billing works is known when
        /// OnInitializationCallback has come.
        /// </summary>
        public IEnumerator Initialize(Ref<bool> refSuccess)
        {
            // A fresh waiter per call, so a notify left over from an earlier Initialize can't
            // release this one.
            initWaitForNotify = new WaitForNotify();
            // If binding fails, no callback is awaited and the result is false at once.
            if (!billingService.Call<bool>("bindService"))
            {
                refSuccess.Value = false;
                yield break;
            }
            yield return initWaitForNotify;
            // Set by OnInitializationCallback, which also releases the wait.
            refSuccess.Value = billingSupported;
        }

        public void OnInitializationCallback(string response)
        {
            var data = Json.Deserialize(response) as Dictionary<string, object>;
            // The same status later answers IsBillingSupported.
            billingSupported = data.GetBool("status");
            initWaitForNotify.Notify();
        }

        /// <summary>
        /// Asks for purchases made but not consumed yet, e.g. ones paid before a crash; they come
        /// back through OnRestorePurchaseCallback.
        /// </summary>
        public bool PostInitialize()
        {
            // Always true; the outcome arrives later through OnRestorePurchaseCallback.
            billingService.Call("getPurchases");
            return true;
        }

        public void Destroy()
        {
            billingService.Call("unbindService");
        }

        public void OnResume()
        {
            // Asking again on resume saves any purchase still unconsumed. restoring is not set, so
            // no restore event is raised.
            billingService.Call("getPurchases");
        }

        public IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> responseRef)
        {
            // A fresh waiter per call, so a notify left over from an earlier request can't release
            // this one.
            productsWaitForNotify = new WaitForNotify();
            // Cleared so that an answer from an earlier request is never parsed as this one.
            productsResponse = null;
            billingService.Call("getItemSkus", Json.Serialize(productIds));
            yield return productsWaitForNotify;

            var data = Json.Deserialize(productsResponse) as Dictionary<string, object>;
            var products = data.GetListOrDefault<object>("products");
            // A missing or false status, or no product list, makes the whole call fail. Partial
            // results are never returned.
            if (data == null || !data.GetBool("status") || products == null)
            {
                responseRef.Value = GetProductsResponse.CreateFailureResponse("invalid response from google play");
                yield break;
            }

            var items = new List<StoreProduct>();
            var invalidItems = new List<StoreProduct>();
            products.SafeForEach<Dictionary<string, object>>(product =>
            {
                var storeProduct = new StoreProduct();
                storeProduct.ProductId = product.GetString("product_id");
                storeProduct.Name = product.GetString("title");
                storeProduct.Description = product.GetString("description");
                storeProduct.DisplayPrice = product.GetString("price");
                storeProduct.Currency = product.GetString("price_currency_code");
                // Prices come in millionths of the currency unit.
                storeProduct.PriceAmount = Convert.ToDecimal(product.GetObject("price_amount_micros", 0)) / 1000000m;
                if (storeProduct.IsValid())
                {
                    items.Add(storeProduct);
                }
                else
                {
                    // Invalid products are still reported, in InvalidStoreProducts.
                    invalidItems.Add(storeProduct);
                }
            });
            responseRef.Value = GetProductsResponse.CreateResponse(items, invalidItems);
        }

        public void OnGetProductsCallback(string response)
        {
            productsResponse = response;
            productsWaitForNotify.Notify();
        }

        public void Purchase(PurchaseRequest request)
        {
            // Remembered so that a failed or cancelled answer, which names no purchase, can still
            // be tied to the request.
            lastRequest = request;
            var data = new Dictionary<string, object>();
            data.Add("product_id", request.PurchasableItem.ProductId);
            // The request id travels as the payload, and CreatePurchasedTransaction matches on it
            // first.
            data.Add("developer_payload", request.RequestId);
            billingService.Call("purchase", Json.Serialize(data));
        }

        public void OnPurchaseCallback(string response)
        {
            // An unreadable answer saves nothing, but lastRequest is still cleared below.
            var data = Json.Deserialize(response) as Dictionary<string, object>;
            if (data != null)
            {
                Transaction transaction;
                if (data.GetBool("status"))
                {
                    transaction = CreatePurchasedTransaction(data);
                }
                else
                {
                    transaction = transactionFactory.CreateTransaction();
                    if (lastRequest != null)
                    {
                        transaction.RequestId = lastRequest.RequestId;
                        transaction.Metadata = lastRequest.Metadata;
                        transaction.PurchasableItem = lastRequest.PurchasableItem;
                    }
                    // Code 1 means a cancel, which is stored with no error status or message. Any
                    // other code is a failure, with the store's message or a default one.
                    if (data.GetInt("response_code") == ResponseUserCanceled)
                    {
                        transaction.State = Transaction.TransactionState.Cancelled;
                    }
                    else
                    {
                        transaction.State = Transaction.TransactionState.Failed;
                        transaction.Status = InAppPurchaseStatus.PurchaseError;
                        transaction.ErrorMessage = data.GetString("message", "Purchase failed");
                    }
                }
                Save(transaction);
            }
            // Cleared after every answer, so a later failure is never tied to this request. Only
            // one request is held: a second Purchase before the answer replaces it.
            lastRequest = null;
        }

        public void RestorePurchases()
        {
            // Marks the next getPurchases answer as a user restore. Answers to PostInitialize or
            // OnResume raise no restore event.
            restoring = true;
            billingService.Call("getPurchases");
        }

        /// <summary>
        /// Every purchase not consumed yet is saved as a completed transaction; it is consumed when
        /// the game finishes it.
        /// </summary>
        public void OnRestorePurchaseCallback(string response)
        {
            var data = Json.Deserialize(response) as Dictionary<string, object>;
            // With a false status nothing is saved, but a pending restore still gets its event
            // with false.
            bool status = data.GetBool("status");
            if (status)
            {
                data.GetListOrDefault<object>("purchases").SafeForEach<Dictionary<string, object>>(purchase =>
                {
                    Save(CreatePurchasedTransaction(purchase));
                });
            }
            if (restoring)
            {
                restoring = false;
                inAppPurchase.OnPurchaseRestoredEvent(status);
            }
        }

        public void FinishPurchase(Transaction transaction)
        {
            var googlePlayTransaction = transaction as GooglePlayTransaction;
            // With no Google Play token nothing is consumed, so the purchase stays open and comes
            // back on the next getPurchases.
            if (googlePlayTransaction == null || googlePlayTransaction.PurchaseToken == null)
            {
                return;
            }
            var data = new Dictionary<string, object>();
            data.Add("purchase_token", googlePlayTransaction.PurchaseToken);
            billingService.Call("consume", Json.Serialize(data));
        }

        public bool IsBillingSupported()
        {
            return billingSupported;
        }

        /// <summary>
        /// A purchase as the store signed it: "purchase_data" (the receipt, JSON text) and its
        /// "signature".
        /// </summary>
        private Transaction CreatePurchasedTransaction(Dictionary<string, object> data)
        {
            var transaction = transactionFactory.CreateTransaction();
            string purchaseData = data.GetString("purchase_data");
            var receipt = Json.Deserialize(purchaseData ?? string.Empty) as Dictionary<string, object>;
            string productId = receipt.GetString("productId");
            string payload = receipt.GetString("developerPayload");

            // Matches the payload, which is the request id, first. Failing that, it takes any open
            // request for the same product, e.g. a restored purchase whose payload matches no live
            // request.
            var request = purchaseRequests.Find(r => r.RequestId == payload) ??
                purchaseRequests.Find(r => r.PurchasableItem.ProductId == productId);
            if (request != null)
            {
                transaction.RequestId = request.RequestId;
                transaction.Metadata = request.Metadata;
            }

            PurchasableItem purchasableItem;
            // The product must be known to inAppPurchase. Otherwise the transaction fails with
            // PurchasableItemNotFound, keeping the request's item when a request was found.
            if (productId != null && inAppPurchase.PurchasableItemsByProductId.TryGetValue(productId, out purchasableItem))
            {
                transaction.State = Transaction.TransactionState.Completed;
                transaction.PurchasableItem = purchasableItem;
                transaction.TransactionId = receipt.GetString("orderId");
                transaction.ReceiptData = purchaseData;
                // Milliseconds since the Unix epoch. A missing value gives the epoch itself.
                object purchaseTime = receipt.GetObject("purchaseTime", 0L);
                transaction.Date = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(purchaseTime)).UtcDateTime
                    .ToString(InAppPurchase.ISO8601_DATE_FORMAT, CultureInfo.InvariantCulture);

                var googlePlayTransaction = transaction as GooglePlayTransaction;
                if (googlePlayTransaction != null)
                {
                    // The signature comes from the outer answer, but the token comes from inside
                    // the receipt.
                    googlePlayTransaction.Signature = data.GetString("signature");
                    googlePlayTransaction.PurchaseToken = receipt.GetString("purchaseToken");
                }
            }
            else
            {
                transaction.State = Transaction.TransactionState.Failed;
                transaction.PurchasableItem = request == null ? null : request.PurchasableItem;
                transaction.Status = InAppPurchaseStatus.PurchasableItemNotFound;
                transaction.ErrorMessage = "Unable to find purchasable item";
            }
            return transaction;
        }

        /// <summary>
        /// If saving fails, the transaction is queued for a later retry and listeners get a
        /// warning instead of losing it.
        /// </summary>
        private void Save(Transaction transaction)
        {
            // Saving runs as a coroutine, so an exception shows up only in this handler, never in
            // the caller.
            coroutines.Begin(transaction.Save())
            .TryCatch<Exception>(e =>
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("code", "google_play_save_txn_failed");
                parameters.Add("message", e.Message);
                parameters.Add("stacktrace", e.StackTrace);
                LogService.Warn(parameters);
                inAppPurchase.OnPurchaseWarningEvent(transaction);
                transactionQueue.Enqueue(transaction);
            });
        }
    }
}
