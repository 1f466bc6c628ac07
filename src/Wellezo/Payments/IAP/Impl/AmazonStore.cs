/*
 * Drives Amazon in-app billing through a native Java billing service object: requests go out by
 * method name with JSON string arguments, and results come back later through the On...Callback
 * methods. GetProducts splits the product ids into batches, waits until every batch has answered,
 * then merges and validates the products. Purchase remembers the requested item so that
 * OnPurchaseCallback can build, fill and save a transaction, queueing it when saving throws. The
 * sandbox flag reported at initialization is copied onto completed Amazon transactions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Util;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.ZLogger;
using Wellezo.Payments.IAP;
using Wellezo.Payments.Database;
using UnityEngine;

namespace Wellezo.Payments.IAP.Impl
{
	public class AmazonStore : IStore
	{
		private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(AmazonStore));
		private InAppPurchase inAppPurchase;
		/// <summary>
		/// Released by OnGetProductsCallback once every batch has answered; GetProducts replaces it
		/// at the start of each run.
		/// </summary>
		private WaitForNotify productsWaitForNotify = new WaitForNotify();
		private Coroutines coroutines;
		/// <summary>
		/// One raw JSON response per batch, filled in arrival order and set to null after a run
		/// that finishes successfully.
		/// </summary>
		private string[] productsResponse;
		private TransactionFactory transactionFactory;
		private PurchaseRequests purchaseRequests;
		/// <summary>
		/// Item of the most recent Purchase call, used as the transaction item when the callback
		/// cannot resolve one, and cleared after each purchase callback.
		/// </summary>
		private PurchasableItem lastPurchasableItem;
		private ITransactionQueue transactionQueue;
		private bool sandboxMode;
		private AndroidJavaObject billingService;
		private readonly int maxSkuRequest = 100;
		private int totalBatches;
		private int batchesProcessed;

		public AmazonStore(InAppPurchase inAppPurchase,
			InAppPurchaseSettings settings,
			ITransactionQueue transactionQueue,
			Coroutines coroutines,
			TransactionFactory transactionFactory,
			PurchaseRequests purchaseRequests)
		{
			this.inAppPurchase = inAppPurchase;
			this.transactionQueue = transactionQueue;
			this.coroutines = coroutines;
			billingService = new AndroidJavaObject(
				"com.wellezo.payments.AmazonBillingService",
				settings.CallbackGameObjectName);
			this.transactionFactory = transactionFactory;
			this.purchaseRequests = purchaseRequests;
		}

		/// <summary>
		/// Reports success as soon as bindService has been called; the sandbox flag arrives
		/// separately through OnInitializationCallback.
		/// </summary>
		public IEnumerator Initialize(Ref<bool> refSuccess)
		{
			billingService.Call<bool>("bindService");
			refSuccess.Value = true;
			yield break;
		}

		public void OnInitializationCallback(string response)
		{
			// A response that is not a JSON object leaves sandboxMode unchanged, which is false
			// unless an earlier callback set it.
			var data = Json.Deserialize(response) as Dictionary<string, object>;
			if (data != null)
			{
				sandboxMode = data.GetBool("sandbox_mode");
			}
		}

		public bool PostInitialize()
		{
			var data = new Dictionary<string, object>();
			data.Add("reset", false);
			// Requests purchases with reset false; RestorePurchases makes the same call with reset
			// true.
			billingService.Call("getPurchases", Json.Serialize(data));
			return true;
		}

		public void Destroy() {}

		public void OnResume()
		{
			var data = new Dictionary<string, object>();
			data.Add("reset", false);
			billingService.Call("getPurchases", Json.Serialize(data));
		}

		public IEnumerator GetProducts(
			List<string> productIds,
			Ref<GetProductsResponse> responseRef)
		{
			// Example: 250 ids give ceil(2.5) = 3 batches, requested as ranges starting at 0, 100
			// and 200 holding 100, 100 and 50 ids, as remainingProducts goes 250, 150, 50.
			totalBatches = (int)Math.Ceiling(productIds.Count / (double)maxSkuRequest);
			productsResponse = new string[totalBatches];
			batchesProcessed = 0;
			productsWaitForNotify = new WaitForNotify();
			int remainingProducts = productIds.Count;
			for (int i=0; i<totalBatches; i++)
			{
				var subProductIds = productIds.GetRange(i * maxSkuRequest, Math.Min(remainingProducts, maxSkuRequest));
				billingService.Call("getItemSkus", Json.Serialize(subProductIds));
				remainingProducts -= 100;
			}

			// Resumes only after OnGetProductsCallback has stored a response for every batch.
			yield return productsWaitForNotify;
			if (productsResponse == null)
			{
				responseRef.Value = GetProductsResponse.CreateFailureResponse("Store Products response is empty from amazon");
			}
			else
			{
				List<object> allProducts = new List<object>();
				for (int i=0; i<totalBatches; i++)
				{
					var data = Json.Deserialize(productsResponse[i]) as Dictionary<string, object>;
					// One unreadable or failed batch fails the whole request, even if the other
					// batches succeeded.
					if (data == null || !data.GetBool("status"))
					{
						responseRef.Value = GetProductsResponse.CreateFailureResponse("invalid response from amazon");
						yield break;
					}

					var productList = data.GetListOrDefault<object>("products");
					if (productList == null)
					{
						responseRef.Value = GetProductsResponse.CreateFailureResponse("invalid response from amazon");
						yield break;
					}

					allProducts.AddRange(data.GetListOrDefault<object>("products"));
				}

				var items = new List<StoreProduct>();
				var invalidItems = new List<StoreProduct>();
				foreach (var productObject in allProducts)
				{
					// Entries that are not JSON objects are logged and skipped, so they appear in
					// neither list.
					var product = productObject as Dictionary<string, object>;
					if (product == null)
					{
						var parameters = new Dictionary<string, object>();
						parameters.Add("code", "amazon_get_products_failure");
						parameters.Add("message", "product_not_dictionary");
						parameters.Add("product", productObject);
						LogService.Error(parameters);
						continue;
					}

					var storeProduct = new AmazonStoreProduct();
					storeProduct.Name = product.GetString("title");
					storeProduct.Description = product.GetString("description");
					storeProduct.DisplayPrice = product.GetString("price");
					storeProduct.ProductId = product.GetString("product_id");

					// Valid products are deduplicated with StoreProduct's Contains comparison; a
					// repeat goes to invalidItems along with products that fail validation.
					if (storeProduct.IsValid())
					{
						if (!items.Contains(storeProduct))
						{
							items.Add(storeProduct);
						}
						else
						{
							invalidItems.Add(storeProduct);
						}
					}
					else
					{
						var parameters = new Dictionary<string, object>();
						parameters.Add("code", "amazon_get_products_failure");
						parameters.Add("message", "store_product_not_valid");
						parameters.Add("product_id", storeProduct.ProductId);
						LogService.Error(parameters);					
						invalidItems.Add(storeProduct);
					}
				}

				responseRef.Value = GetProductsResponse.CreateResponse(items, invalidItems);
				productsResponse = null;
			}
		}

		public void OnGetProductsCallback(string response)
		{
			// Responses are stored by arrival count rather than by batch index, so the product
			// order follows the order in which the answers arrive.
			productsResponse[batchesProcessed] = response;
			batchesProcessed ++;
			if (batchesProcessed >= totalBatches)
			{
				productsWaitForNotify.Notify();
			}
		}

		public void Purchase(PurchaseRequest request)
		{
			// Remembered so that OnPurchaseCallback has an item for cancelled and unmatched
			// purchases.
			lastPurchasableItem = request.PurchasableItem;
			var data = new Dictionary<string, object>();
			data.Add("product_id", request.PurchasableItem.ProductId);
			billingService.Call("purchase", Json.Serialize(data));
		}

		public void FinishPurchase(Transaction transaction)
		{
			// The transaction id is the Amazon receipt id, which is reported as fulfilled through
			// consume.
			var data = new Dictionary<string, object>();
			data.Add("receipt_id", transaction.TransactionId);
			data.Add("fulfillment_result", "FULFILLED");
			billingService.Call("consume", Json.Serialize(data));
		}

		public void RestorePurchases()
		{
			var data = new Dictionary<string, object>();
			data.Add("reset", true);
			billingService.Call("getPurchases", Json.Serialize(data));
		}

		public void OnPurchaseCallback(string response)
		{
			var data = Json.Deserialize(response) as Dictionary<string, object>;
			if (data != null)
			{
				var transaction = transactionFactory.CreateTransaction();
				// On success, a pending request with the same product id supplies RequestId and
				// Metadata, and the product must also be in the purchasable items map for the
				// transaction to complete.
				if (data.GetBool("status") == true)
				{
					string productId = data.GetString("product_id");
					string userId = data.GetString("user_id");
					var request = purchaseRequests.Find(purchaseRequest => purchaseRequest.PurchasableItem.ProductId == productId);
					if (request != null)
					{
						transaction.RequestId = request.RequestId;
						transaction.Metadata = request.Metadata;
					}

					PurchasableItem purchasableItem;
					if (inAppPurchase.PurchasableItemsByProductId.TryGetValue(productId, out purchasableItem))
					{
						transaction.TransactionId = data.GetString("receipt_id");
						transaction.PurchasableItem = purchasableItem;
						transaction.Date = data.GetString("purchase_date");
						transaction.State = Transaction.TransactionState.Completed;

						// The cast requires the factory to create AmazonTransaction instances; any
						// other type throws InvalidCastException here.
						var amazonTransaction = (AmazonTransaction)transaction;
						amazonTransaction.UserId = userId;
						amazonTransaction.Sandbox = sandboxMode;
					}
					else
					{
						// An unknown product id is recorded as a failed transaction on the last
						// requested item instead of being dropped.
						transaction.State = Transaction.TransactionState.Failed;
						transaction.PurchasableItem = lastPurchasableItem;
						transaction.Status = InAppPurchaseStatus.PurchasableItemNotFound;
						transaction.ErrorMessage = "Unable to find purchasable item";
					}
				}
				else
				{
					// Any response whose status is false is treated as a cancellation.
					transaction.State = Transaction.TransactionState.Cancelled;
					transaction.PurchasableItem = lastPurchasableItem;
				}

				// The save runs as a coroutine; if it throws, the error is logged as a warning, a
				// purchase warning event is raised and the transaction goes to the transaction
				// queue.
				coroutines.Begin(transaction.Save())
				.TryCatch<Exception>(e =>
				{
					var parameters = new Dictionary<string, object>();
					parameters.Add("code", "amazon_save_txn_failed");
					parameters.Add("message", e.Message);
					parameters.Add("stacktrace", e.StackTrace);
					LogService.Warn(parameters);
					inAppPurchase.OnPurchaseWarningEvent(transaction);
					transactionQueue.Enqueue(transaction);
				});
			}

			// Cleared even when the response could not be parsed, in which case no transaction is
			// saved.
			lastPurchasableItem = null;
		}

		public void OnRestorePurchaseCallback(string response)
		{}

		public bool IsBillingSupported()
		{
			return true;
		}
	}
}
