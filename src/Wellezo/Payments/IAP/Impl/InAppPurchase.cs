/*
 * Coordinates in-app purchasing by choosing a store backend when constructed and driving it
 * through setup, product loading, purchases and restores. Initialize first initializes the store,
 * then loads products by matching catalog products to store products on product id. Only if both
 * succeed does it load the persisted purchase requests, post-initialize the store, mark itself
 * initialized and start the transaction queue. Purchase, RestorePurchases, FinishTransaction and
 * the public GetProducts refuse to work before that point. Coroutine steps hand results back
 * through Ref holders, and outcomes reach callers through events raised by the protected internal
 * On...Event methods, which log any exception a subscriber throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Payments.IAP.Impl {
	/// <summary>
	/// Store callbacks and the transaction factory receive this instance, so they can raise its
	/// purchase events through the protected internal On...Event methods.
	/// </summary>
	public class InAppPurchase : IInAppPurchase {

		/// <summary>
		/// Timestamps must match exactly, with a literal 'T' between date and time and a trailing
		/// literal 'Z'. Values with fractional seconds or a numeric offset fail TryParseExact in
		/// GetTransactionHistory.
		/// </summary>
		public const string ISO8601_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";
		private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger (typeof(InAppPurchase));

		private readonly Coroutines coroutines;
		private readonly ITrackService trackService;
		private readonly IInAppPurchaseService inAppPurchaseService;
		private readonly ICatalogService catalogService;
		private readonly IServiceClient serviceClient;
		private readonly TransactionFactory transactionFactory;
		/// <summary>
		/// Holds purchase requests that have not been finished yet. Purchase adds and saves to it,
		/// Initialize loads it, and FinishTransaction deletes from it.
		/// </summary>
		private readonly PurchaseRequests purchaseRequests;
		private readonly InAppPurchaseSettings settings;
		private readonly ITransactionQueue transactionQueue;

		public event EventHandler<OnReadyEventArgs> OnReady;
		public event EventHandler<TransactionEventArgs> OnPurchaseWarning;
		public event EventHandler<TransactionEventArgs> OnPurchaseCompleted;
		public event EventHandler<TransactionEventArgs> OnPurchaseFailed;
		public event EventHandler<TransactionEventArgs> OnPurchaseCancelled;
		public event EventHandler<PurchaseRestoredEventArgs> OnPurchaseRestored;
		public event EventHandler<TransactionEventArgs> OnPurchasePendingApproval;
		public event EventHandler<GetProductsEventArgs> OnGetProducts;
		public event EventHandler<GetTransactionHistoryEventArgs> OnGetTransactionHistory;

		public IStore Store { get; private set; }
		public ReadOnlyCollection<string> InvalidProductIds { get; private set; }
		/// <summary>
		/// The following product collections are replaced together at the end of a successful
		/// product load. A failed load keeps the previous contents, which are null before the first
		/// success.
		/// </summary>
		public ReadOnlyCollection<PurchasableItem> PurchasableItems { get; private set; }
		public Dictionary<string, PurchasableItem> PurchasableItemsById { get; private set; }
		public Dictionary<string, PurchasableItem> PurchasableItemsByProductId { get; private set; }

		/// <summary>
		/// Set while the private GetProducts is running. A second call made during that time fails
		/// at once instead of waiting.
		/// </summary>
		bool gettingProducts;
		public bool IsInitialized { get; private set; }

		public InAppPurchase(ICatalogService catalogService, IInAppPurchaseService inAppPurchaseService, IServiceClient serviceClient, Coroutines coroutines,
			ITrackService trackService, InAppPurchaseSettings settings, ITransactionQueue transactionQueue) {
			this.catalogService = catalogService;
			this.serviceClient = serviceClient;
			this.inAppPurchaseService = inAppPurchaseService;
			this.coroutines = coroutines;
			this.trackService = trackService;
			this.settings = settings;
			this.gettingProducts = false;
			this.transactionQueue = transactionQueue;

			// purchaseRequests is built first because the transaction factory and the real stores
			// take it as a dependency.
			this.purchaseRequests = new PurchaseRequests (this);
			this.transactionFactory = new TransactionFactory (this, transactionQueue, this.inAppPurchaseService, this.purchaseRequests);

			// The play-test setting takes precedence over the device check. In play-test mode a
			// simulation store is used even on an Amazon device.
			if (settings.IsPlayTest == true) {
				this.Store = new SimulationStore (this, transactionQueue, coroutines, transactionFactory, inAppPurchaseService, settings);
				LogService.Info (new Dictionary<string, object> {
					{ "code", "playtest_mode_detected" },
					{ "message", "initialized_with_playtest_mode" }
				});
			} else if (Device.IsAmazon ()) {
				this.Store = new AmazonStore (this, settings, transactionQueue, coroutines, transactionFactory, purchaseRequests);
			} else {
				this.Store = new GooglePlayStore (this, settings, transactionQueue, coroutines, transactionFactory, purchaseRequests);
			}
		}

		/// <summary>
		/// Needs a session on the service client, otherwise it logs an error and returns without
		/// raising OnReady. A second call after success raises OnReady with success again and does
		/// no work.
		/// </summary>
		public IEnumerator Initialize () {
			if (this.serviceClient.Session == null) {
				LogService.Error (new Dictionary<string, object> {
					{ "code", "initialization_failed" },
					{ "message", "session_not_found" }
				});
				yield break;
			}

			if (this.IsInitialized == true) {
				this.OnReadyEvent (OnReadyEventArgs.CreateSuccess ());

				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "succeed", settings.ApiVersion, settings.GameVersion, null));

				LogService.Warn (new Dictionary<string, object> {
					{ "code", "already_initialized" }
				});

				yield break;
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "started", settings.ApiVersion, settings.GameVersion, null));

			var _init = new Ref<bool> ();
			// The store reports its outcome through the Ref. A Ref that is left unset reads as
			// false and is handled as a native failure.
			yield return this.Store.Initialize (_init);

			if (_init == null || _init.Value != true) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "failed", settings.ApiVersion, settings.GameVersion, null));

				this.OnReadyEvent (OnReadyEventArgs.CreateFailure (InAppPurchaseStatus.InitializationError, "Native initialization Error", null));

				LogService.Error (new Dictionary<string, object> {
					{ "code", "initialization_failed" },
					{ "message", "native_plugin_failed" }
				});

				yield break;
			}

			var getProductsRefs = new Ref<GetProductsEventArgs> ();
			// The private GetProducts sets Value on every path that ends normally, so
			// getProductArgs is not null here unless a step throws.
			yield return this.GetProducts (getProductsRefs);

			GetProductsEventArgs getProductArgs = getProductsRefs.Value;
			OnReadyEventArgs readyEventArgs;
			if (getProductArgs.Status == InAppPurchaseStatus.Success) {
				readyEventArgs = OnReadyEventArgs.CreateSuccess ();

				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "succeed", settings.ApiVersion, settings.GameVersion, null));

				// These steps run only after products load. On a product failure IsInitialized
				// stays false, so a later Initialize call repeats the whole sequence, including
				// Store.Initialize.
				purchaseRequests.Load ();
				this.Store.PostInitialize ();

				this.IsInitialized = true;

				this.transactionQueue.Start ();
			} else {
				// The status comes from the product load, for example ProductsNotFound when the
				// catalog returned nothing.
				readyEventArgs = OnReadyEventArgs.CreateFailure (getProductArgs.Status, getProductArgs.ErrorMessage, "Check Catalog and Store to make sure products are setup properly.");

				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "failed", settings.ApiVersion, settings.GameVersion, "products_not_found"));
			}


			this.OnReadyEvent (readyEventArgs);

		}

		/// <summary>
		/// Stops the queue before tearing down the store. IsInitialized is not reset here.
		/// </summary>
		public void Destroy () {
			transactionQueue.Stop ();
			this.Store.Destroy ();
		}

		/// <summary>
		/// Refreshes products through the public GetProducts so OnGetProducts subscribers receive
		/// the new list, then notifies the store. Before initialization it does nothing.
		/// </summary>
		public IEnumerator OnResume () {
			if (this.IsInitialized == false) {
				yield break;
			}

			yield return this.GetProducts ();
			this.Store.OnResume ();
		}

		public IEnumerator OnPause () {
			yield return LogService.FlushAll ();
		}

		/// <summary>
		/// Reports the outcome only through OnGetProducts. Before initialization it raises a Failed
		/// result without contacting the catalog or the store.
		/// </summary>
		public IEnumerator GetProducts () {
			if (this.IsInitialized == false) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "not_initialized"));
				var getProductsEvent = GetProductsEventArgs.CreateFailure (global::Wellezo.Payments.IAP.InAppPurchaseStatus.Failed, "InAppPurchase is not initialized");
				OnGetProductsEvent (getProductsEvent);
				yield break;
			}
			var getProductArgsRef = new Ref<GetProductsEventArgs> ();
			yield return GetProducts (getProductArgsRef);

			OnGetProductsEvent (getProductArgsRef.Value);
		}

		/// <summary>
		/// Fetches catalog products, asks the store for their product ids, and joins the two by
		/// product id into purchasable items. The outcome goes into the Ref, and gettingProducts is
		/// cleared on each path that finishes normally.
		/// </summary>
		private IEnumerator GetProducts (Ref<GetProductsEventArgs> getProductsArgsRef) {
			if (this.gettingProducts == true) {
				getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure (global::Wellezo.Payments.IAP.InAppPurchaseStatus.Failed,
					"Can only service a single GetProducts request at a time");
				yield break;
			} else {
				this.gettingProducts = true;
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "started"));

			var catalogProductsRef = new Ref<List <CatalogProduct>> ();

			// A catalog exception is tracked, logged and swallowed. The Ref then stays empty and
			// falls into the empty-catalog branch below.
			yield return this.catalogService.GetProducts (catalogProductsRef).TryCatch<Exception> ((e) => {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "failed", "catalog_products_exception", e.Message));

				LogService.Error (new Dictionary<string,object> {
					{ "code", "catalog_products_failed" },
					{ "message", e.Message },
					{ "stacktrace", e.StackTrace }
				});
			});

			var catalogProducts = catalogProductsRef.Value;
			if (catalogProducts == null || catalogProducts.Count == 0) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "failed", "catalog_products_not_found"));
				getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure (
					global::Wellezo.Payments.IAP.InAppPurchaseStatus.ProductsNotFound,
					"Catalog Product is empty");
				this.gettingProducts = false;
				LogService.Error (new Dictionary<string,object> {
					{ "code", "catalog_not_found" },
					{ "os", Device.Os },
					{ "form_factor", Device.FormFactor }
				});
				yield break;
			}

			// The ids keep catalog order. Duplicate product ids in the catalog are passed on to
			// the store unchanged.
			var storeProductIds = catalogProducts.ConvertAll<string> (ProductToId);
			var getProductsResponseRef = new Ref<GetProductsResponse> ();
			// Store exceptions are swallowed in the same way, leaving a null response that becomes
			// a Failed status with "Store products not found".
			yield return this.Store.GetProducts (storeProductIds, getProductsResponseRef).TryCatch<Exception> ((e) => {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "failed", "store_products_exception", e.Message));

				LogService.Error (new Dictionary<string,object> {
					{ "code", "store_products_failed" },
					{ "message", e.Message },
					{ "stacktrace", e.StackTrace }
				});
			});

			var getProductsResponse = getProductsResponseRef.Value;
			if (getProductsResponse == null || getProductsResponse.Status != InAppPurchaseStatus.Success) {
				var failedStatus = getProductsResponse == null ? InAppPurchaseStatus.Failed : getProductsResponse.Status;
				var failedMessage = getProductsResponse == null ? "Store products not found" : getProductsResponse.ErrorMessage;
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "failed", "store_products_exception"));
				getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure (failedStatus, failedMessage);
				this.gettingProducts = false;
				LogService.Error (new Dictionary<string,object> {
					{ "code", "get_products_failed" },
					{ "error", failedMessage }
				});
				yield break;
			}

			var purchasableItemsResult = new List<PurchasableItem> ();
			var purchasableItemsById = new Dictionary<string, PurchasableItem> ();
			var purchasableItemsByProductId = new Dictionary<string, PurchasableItem> ();

			var invalidProductIds = new List<string> ();

			var storeProductMap = new Dictionary<string, StoreProduct> ();
			// A duplicate product id from the store throws outside Production. In Production the
			// first store product with that id is kept and later ones are ignored.
			foreach (var storeProduct in getProductsResponse.StoreProducts) {
				if (storeProductMap.ContainsKey (storeProduct.ProductId) == false) {
					storeProductMap.Add (storeProduct.ProductId, storeProduct);
				} else {
					if (this.settings.ContentEnvironment != Environment.Production) {
						throw new ArgumentException (String.Format ("Items cannot have the same product_id. Your game is incorrectly configured with the item {0}.", storeProduct.ProductId));
					}
				}
			}

			// Catalog products with no matching store product are collected as invalid rather than
			// dropped. For example, catalog [a, b, c] with store results [a, c] gives items a and
			// c and invalid ids [b].
			foreach (var catalogProduct in catalogProducts) {
				StoreProduct storeProduct;
				if (storeProductMap.TryGetValue (catalogProduct.ProductId, out storeProduct) == true) {
					var purchasableItem = new PurchasableItem (catalogProduct, storeProduct);
					// The item is added to the list before the duplicate checks. In Production a
					// duplicate therefore stays in PurchasableItems, while each dictionary keeps
					// only the first item for that key.
					purchasableItemsResult.Add (purchasableItem);
					if (purchasableItemsById.ContainsKey (purchasableItem.Id) == false) {
						purchasableItemsById.Add (purchasableItem.Id, purchasableItem);
					} else {
						if (this.settings.ContentEnvironment != Environment.Production) {
							throw new ArgumentException (String.Format ("Items cannot have the same id. Your game is incorrectly configured with the item {0}.", purchasableItem.Id));
						}
					}

					if (purchasableItemsByProductId.ContainsKey (purchasableItem.ProductId) == false) {
						purchasableItemsByProductId.Add (purchasableItem.ProductId, purchasableItem);
					} else {
						if (this.settings.ContentEnvironment != Environment.Production) {
							throw new ArgumentException (String.Format ("Items cannot have the same product_id. Your game is incorrectly configured with the item {0}.", purchasableItem.ProductId));
						}
					}

				} else {
					invalidProductIds.Add (catalogProduct.ProductId);
				}
			}

			this.PurchasableItems = purchasableItemsResult.AsReadOnly ();
			this.InvalidProductIds = invalidProductIds.AsReadOnly ();
			this.PurchasableItemsById = purchasableItemsById;
			this.PurchasableItemsByProductId = purchasableItemsByProductId;

			getProductsArgsRef.Value = GetProductsEventArgs.CreateSuccess (this.PurchasableItems);

			// The counts are sent as strings, invalid count first. For the example above the
			// tracked values are "1" and "2".
			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("get_products", "succeed", invalidProductIds.Count.ToString (), purchasableItemsResult.Count.ToString ()));

			this.gettingProducts = false;
		}

		/// <summary>
		/// Wraps the item in a new request, so it behaves like calling the request overload
		/// directly.
		/// </summary>
		public IEnumerator Purchase (PurchasableItem purchasableItem) {
			PurchaseRequest request = PurchaseRequest.CreateRequest (purchasableItem);
			yield return Purchase (request);
		}

		public IEnumerator Purchase (PurchaseRequest purchaseRequest) {

			purchaseRequest.StartTime = new System.DateTime();

			var purchasableItem = purchaseRequest.PurchasableItem;
			// Even before initialization the caller gets a Failed transaction through
			// OnPurchaseFailed, carrying the request id so it can be matched.
			if (this.IsInitialized == false) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "not_ready"));
				
				Transaction transaction = transactionFactory.CreateTransaction();
				transaction.RequestId = purchaseRequest.RequestId;
				transaction.State = Transaction.TransactionState.Failed;
				transaction.PurchasableItem = purchasableItem;
				transaction.ErrorMessage = "InAppPurchase is not ready";
				
				OnPurchaseFailedEvent(transaction);

				LogService.Warn (new Dictionary<string, object> {
					{ "code", "client_not_initialized" },
					{ "method", "purchase" }
				});

				yield break;
			}

			PurchasableItem item;
			// The lookup uses Id in the latest product load, so an item kept from an older load
			// fails if its Id is no longer present.
			if (this.PurchasableItemsById.TryGetValue (purchasableItem.Id, out item) == true) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "initiated", item.ProductId));

				var riskResponse = new Ref<Dictionary<string, object>> ();
				// The risk check runs before any store call. Purchase is rejected only when a
				// response dictionary came back and GetBool, given true as its fallback, yields
				// false for "success".
				yield return this.inAppPurchaseService.Screen (item, riskResponse);
                if (riskResponse != null && riskResponse.Value != null && !CollectionsUtil.GetBool(riskResponse.Value, "success", true))
                {
    				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "risk_rejected", item.ProductId));
                    Transaction transaction = transactionFactory.CreateTransaction();
                    transaction.RequestId = purchaseRequest.RequestId;
                    transaction.State = Transaction.TransactionState.Failed;
                    transaction.PurchasableItem = purchasableItem;
                    transaction.ErrorMessage = "Risk rejected transactions";

                    OnPurchaseFailedEvent(transaction);
				    yield break;   
                }

				// Only one active request per product id is allowed. A pending request for the
				// same product id takes priority over the new one.
				PurchaseRequest oldRequest = purchaseRequests.Find(r => r.PurchasableItem.ProductId ==
					purchaseRequest.PurchasableItem.ProductId);

				if (oldRequest != null) {
					// An expired old request is deleted and the new request replaces it. An
					// unexpired one is sent to the store again and the new request is discarded
					// without being saved, so transaction events carry the old request id.
					if (oldRequest.HasTimeout()) {
						purchaseRequests.Delete (oldRequest);
					} else {
						this.Store.Purchase (oldRequest);
						yield break;
					}

				}

				// The request is saved before the store is called, so it survives a restart and is
				// reloaded by Initialize through purchaseRequests.Load.
				purchaseRequests.Add (purchaseRequest);
				purchaseRequests.Save ();

				this.Store.Purchase (purchaseRequest);
			} else {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "item_not_found", purchasableItem.ProductId));
				Transaction transaction = transactionFactory.CreateTransaction();
				transaction.RequestId = purchaseRequest.RequestId;
				transaction.State = Transaction.TransactionState.Failed;
				transaction.PurchasableItem = purchasableItem;
				transaction.ErrorMessage = "Item not found";
				
				OnPurchaseFailedEvent(transaction);
			}
		}

		/// <summary>
		/// When nobody is subscribed to OnGetTransactionHistory, the method returns without calling
		/// the service.
		/// </summary>
		public IEnumerator GetTransactionHistory (TransactionHistoryRequest transactionHistoryRequest) {

			if (this.OnGetTransactionHistory == null) {
				yield break;
			}

			var getTransactionHistoryResponse = new Ref<Dictionary<string, object>> ();
			yield return this.inAppPurchaseService.GetTransactionHistory (transactionHistoryRequest.Page, transactionHistoryRequest.PerPage, getTransactionHistoryResponse);

			// A response that was never set or is null, and a missing "transaction_history" list
			// below, produce the same Failed event.
			if (!getTransactionHistoryResponse.IsSet || getTransactionHistoryResponse.Value == null) {
				this.OnTransactionHistoryEvent (GetTransactionHistoryEventArgs.CreateFailure (InAppPurchaseStatus.Failed, "Failed to retrieve transaction history"));
				yield break;
			}

			var transactionHistory = new List<TransactionHistory> ();

			var transactionHistoryResponse = getTransactionHistoryResponse.Value;

			var freqs = CollectionsUtil.GetListOrDefault<object> (transactionHistoryResponse, "transaction_history");
			if (freqs == null) {
				this.OnTransactionHistoryEvent (GetTransactionHistoryEventArgs.CreateFailure (InAppPurchaseStatus.Failed, "Failed to retrieve transaction history"));
				yield break;
			}

			foreach (var freq in freqs) {

				// Entries that are not dictionaries are skipped silently, so the result can hold
				// fewer items than the response.
				var data = freq as Dictionary<string, object>;
				if (data != null) {
					var item = new TransactionHistory ();

					item.TransactionId = CollectionsUtil.GetString (data, "transaction_identifier");
					item.os = CollectionsUtil.GetString (data, "os");
					item.ProductId = CollectionsUtil.GetString (data, "product_id");

					var dateString = CollectionsUtil.GetString (data, "occurred_at");

					var style = DateTimeStyles.None;
					var culture = CultureInfo.InvariantCulture;

					// TryParseExact always overwrites this value. TransactionDate is assigned only
					// on a successful parse and is otherwise left as the item holds it.
					DateTime outputDate = DateTime.Now;

					if (DateTime.TryParseExact (dateString, InAppPurchase.ISO8601_DATE_FORMAT, culture, style, out outputDate)) {
						item.TransactionDate = outputDate;
					}

					transactionHistory.Add (item);
				}
			}

			this.OnTransactionHistoryEvent (GetTransactionHistoryEventArgs.CreateSuccess (transactionHistory.AsReadOnly ()));
		}

		/// <summary>
		/// Runs synchronously and only starts the store restore. It does not raise an event itself.
		/// </summary>
		public void RestorePurchases () {
			if (this.IsInitialized == false) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("restorePurchases", "not_ready"));
				LogService.Warn (new Dictionary<string, object> {
					{ "code", "client_not_initialized" },
					{ "method", "restorePurchases" }
				});
				return;
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("restorePurchases", "initiated"));
			this.Store.RestorePurchases ();
		}

		/// <summary>
		/// Before initialization it only tracks and logs, and neither the store nor the saved
		/// requests are changed.
		/// </summary>
		public void FinishTransaction (Transaction transaction) {
			if (this.IsInitialized == false) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("restorePurchases", "not_ready"));
				LogService.Warn (new Dictionary<string, object> {
					{ "code", "client_not_initialized" },
					{ "method", "finishTransaction" }
				});
				return;
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("finishPurchase", "initiated"));

			this.Store.FinishPurchase (transaction);
			// The store is told first. Then every saved request with the transaction's request id,
			// or with the same product id when both items are present, is deleted, so one finished
			// transaction clears all pending requests for that product.
			purchaseRequests.Delete (purchaseRequest => purchaseRequest.RequestId == transaction.RequestId ||
			                         (purchaseRequest.PurchasableItem != null && transaction.PurchasableItem != null && purchaseRequest.PurchasableItem.ProductId == transaction.PurchasableItem.ProductId));

		}

		/// <summary>
		/// Subscriber exceptions are logged and do not reach the caller. As with any multicast
		/// delegate, a throwing handler stops the handlers after it from running.
		/// </summary>
		protected internal void OnTransactionHistoryEvent (GetTransactionHistoryEventArgs eventArgs) {
			if (this.OnGetTransactionHistory != null) {
				try {
					this.OnGetTransactionHistory (this, eventArgs);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}
		}

		/// <summary>
		/// The event is tracked whenever the args are non-null, even when nobody is subscribed.
		/// </summary>
		protected internal void OnReadyEvent (OnReadyEventArgs onReadyEventArgs) {
			if (this.OnReady != null) {
				try {
					this.OnReady (this, onReadyEventArgs);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			if (onReadyEventArgs != null) {
				trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("initialize", "event", onReadyEventArgs.Status.ToString (), onReadyEventArgs.Status.ToString (), onReadyEventArgs.ErrorMessage));
			}
		}

		/// <summary>
		/// The warning is tracked whether or not there are subscribers.
		/// </summary>
		protected internal void OnPurchaseWarningEvent (Transaction transaction) {
			if (this.OnPurchaseWarning != null) {
				var args = new TransactionEventArgs (transaction);
				try {
					this.OnPurchaseWarning (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "warning"));
		}

		/// <summary>
		/// The transaction may be null. The product id is then tracked as null.
		/// </summary>
		protected internal void OnPurchaseCompletedEvent (Transaction transaction) {
			if (this.OnPurchaseCompleted != null) {
				var args = new TransactionEventArgs (transaction);
				try {
					this.OnPurchaseCompleted (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			string productId = transaction == null || transaction.PurchasableItem == null ? null : transaction.PurchasableItem.ProductId;

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "completed", productId));
		}

		/// <summary>
		/// Accepts a null transaction. The service Failed report below is started only when
		/// OnPurchaseFailed has at least one subscriber.
		/// </summary>
		protected internal void OnPurchaseFailedEvent (Transaction transaction) {
			if (this.OnPurchaseFailed != null) {
				var args = new TransactionEventArgs (transaction);
				try {
					this.OnPurchaseFailed (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}

				// Runs as a separate coroutine that is not awaited. Its exceptions are logged
				// instead of being raised here.
				coroutines.Begin (inAppPurchaseService.Failed (transaction)).TryCatch<Exception> ((e) => {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", e.Message },
						{ "stacktrace", e.StackTrace }
					});
				});
			}

			string productId = transaction == null || transaction.PurchasableItem == null ? null : transaction.PurchasableItem.ProductId;
			string status = transaction == null ? null : transaction.Status.ToString ();
			string error = transaction == null ? null : transaction.ErrorMessage;

			// Tracking and the warning log happen for every failure, whether or not there are
			// subscribers.
			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "failed", productId, status, error));

			LogService.Warn (new Dictionary<string, object> {
				{ "code", "purchase_failed" },
				{ "product_id", productId },
				{ "error", error }
			});
		}

		/// <summary>
		/// The transaction must be non-null, because its PurchasableItem is read below without a
		/// null check on the transaction.
		/// </summary>
		protected internal void OnPurchaseCancelledEvent (Transaction transaction) {
			if (this.OnPurchaseCancelled != null) {
				var args = new TransactionEventArgs (transaction);
				try {
					this.OnPurchaseCancelled (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			string productId = transaction.PurchasableItem == null ? null : transaction.PurchasableItem.ProductId;

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "cancelled", productId));
		}

		/// <summary>
		/// Receives only a bool outcome rather than a transaction, and tracks it as the string
		/// "True" or "False".
		/// </summary>
		protected internal void OnPurchaseRestoredEvent (bool status) {
			if (this.OnPurchaseRestored != null) {
				var args = new PurchaseRestoredEventArgs (status);
				try {
					this.OnPurchaseRestored (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "restored", status.ToString ()));
		}

		/// <summary>
		/// The transaction may be null. The product id is then tracked as null.
		/// </summary>
		protected internal void OnPurchasePendingApprovalEvent (Transaction transaction) {
			if (this.OnPurchasePendingApproval != null) {
				var args = new TransactionEventArgs (transaction);
				try {
					this.OnPurchasePendingApproval (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}

			string productId = transaction == null || transaction.PurchasableItem == null ? null : transaction.PurchasableItem.ProductId;
			trackService.LogCount ("inAppPurchase", 1, new Taxonomy ("purchase", "pending_approval", productId));
		}

		/// <summary>
		/// Raises OnGetProducts without tracking a count, since GetProducts has already tracked its
		/// own start and outcome.
		/// </summary>
		protected internal void OnGetProductsEvent (GetProductsEventArgs args) {
			if (this.OnGetProducts != null) {
				try {
					this.OnGetProducts (this, args);
				} catch (Exception ex) {
					LogService.Error (new Dictionary<string, object> {
						{ "code", "exception" },
						{ "message", ex.Message },
						{ "stacktrace", ex.StackTrace }
					});
				}
			}
		}

		/// <summary>
		/// Used as the ConvertAll converter, turning catalog products into store product ids.
		/// </summary>
		private static string ProductToId (CatalogProduct product) {
			return product.ProductId;
		}

		/// <summary>
		/// Delegates to the store chosen in the constructor, so it can be called before Initialize.
		/// </summary>
		public bool IsBillingSupported () {
			return this.Store.IsBillingSupported ();
		}

	}

}
