/*
 * Implements IStore without a platform store. Initialization always succeeds, billing is always
 * reported as supported, and a purchase completes at once with a transaction made locally. Product
 * details still come from the backend through IInAppPurchaseService and are split into valid and
 * unknown lists. Native callbacks, restores and finishing a purchase do nothing, so any messages
 * forwarded to this store are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Payments.IAP.Impl
{
    public class SimulationStore : IStore
    {
        private static readonly Logger logger = new Logger(typeof (SimulationStore));

        private InAppPurchase inAppPurchase;

        private TransactionFactory transactionFactory;

        private IInAppPurchaseService inAppPurchaseService;

        private InAppPurchaseSettings settings;

        private ITransactionQueue transactionQueue;

        private Coroutines coroutines;

        public SimulationStore(InAppPurchase inAppPurchase,
                               ITransactionQueue transactionQueue,
                               Coroutines coroutines,
                               TransactionFactory transactionFactory,
                               IInAppPurchaseService inAppPurchaseService,
                               InAppPurchaseSettings inAppPurchaseSettings
            )
        {
            this.inAppPurchase = inAppPurchase;
            this.transactionQueue = transactionQueue;
            this.transactionFactory = transactionFactory;
            this.coroutines = coroutines;
            this.inAppPurchaseService = inAppPurchaseService;
            settings = inAppPurchaseSettings;
        }

        public IEnumerator Initialize(Ref<bool> refSuccess)
        {
            // Sets success without waiting, so initialization finishes on its first step.
            refSuccess.Value = true;
            yield break;
        }

        public bool PostInitialize()
        {
            return true;
        }

        public void Destroy()
        {
        }

        public IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> getProductsResponseRef)
        {
            Ref<Dictionary<string, object>> getProductsResponse = new Ref<Dictionary<string, object>>();
            // The service throws on a failed request, so in that case no response is built here.
            yield return inAppPurchaseService.GetProducts(productIds, getProductsResponse);

            List<StoreProduct> productDetails = new List<StoreProduct>();
            List<StoreProduct> unknownProductDetails = new List<StoreProduct>();
            Dictionary<string, object> response = getProductsResponse.Value;

            // A null response yields a GetProductsResponse with both lists empty.
            if (response != null)
            {
                // Expects a "products" list whose entries are JSON objects.
                List<object> productsList = response["products"] as List<object>;
                foreach (object productEntry in productsList)
                {
                    Dictionary<string, object> product = productEntry as Dictionary<string, object>;
                    StoreProduct storeProduct = new StoreProduct();

                    storeProduct.Name = CollectionsUtil.GetString(product, "name");
                    storeProduct.Description = CollectionsUtil.GetString(product, "description");
                    storeProduct.Currency = CollectionsUtil.GetString(product, "currency");
                    storeProduct.DisplayPrice = CollectionsUtil.GetString(product, "display_price");
                    // price_amount defaults to 0 when absent, which fails IsValid on non-Amazon
                    // devices. Convert.ToDecimal turns a parsed number such as 0.99 into 0.99m.
                    storeProduct.PriceAmount = Convert.ToDecimal(CollectionsUtil.GetObject(product, "price_amount", 0));
                    storeProduct.ProductId = CollectionsUtil.GetString(product, "product_id");

                    // Entries that fail the check are kept in the unknown list rather than
                    // dropped, so callers can see which products came back incomplete.
                    if (storeProduct.IsValid())
                    {
                        productDetails.Add(storeProduct);
                    }
                    else
                    {
                        unknownProductDetails.Add(storeProduct);
                    }
                }
            }

            getProductsResponseRef.Value = GetProductsResponse.CreateResponse(productDetails, unknownProductDetails);
        }

        public void OnResume()
        {
            
        }

        /// <summary>
        /// Completes synchronously: the transaction is built and handed to OnPurchaseCompletedEvent
        /// within this call, using a fresh GUID as its id and no store receipt.
        /// </summary>
        public void Purchase(PurchaseRequest request)
        {
            // The factory still picks the Amazon or Google Play type from the device, so Validate
            // adds that type's receipt fields.
            Transaction transaction = transactionFactory.CreateTransaction();
            transaction.RequestId = request.RequestId;
            transaction.State = Transaction.TransactionState.Completed;
            transaction.PurchasableItem = request.PurchasableItem;
            transaction.TransactionId = Guid.NewGuid().ToString();
            // Play-test settings mark the receipt with "play_test"; otherwise the receipt is an
            // empty string.
            transaction.ReceiptData = settings.IsPlayTest ? "play_test" : string.Empty;
            transaction.Metadata = request.Metadata;
            inAppPurchase.OnPurchaseCompletedEvent(transaction);
        }

        public void FinishPurchase(Transaction transaction)
        {
        }

        public void RestorePurchases()
        {
        }

        public void OnInitializationCallback(string response)
        {
        }

        public void OnGetProductsCallback(string response)
        {
        }

        public void OnPurchaseCallback(string response)
        {
        }

        public void OnRestorePurchaseCallback(string response)
        {
        }

        public bool IsBillingSupported()
        {
            return true;
        }
    }
}
