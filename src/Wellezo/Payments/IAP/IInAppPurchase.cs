/*
 * The app-facing purchase API. Initialize, GetProducts, Purchase and GetTransactionHistory return
 * only an IEnumerator, which carries no result of its own. The matching events carry the outcomes
 * in OnReadyEventArgs, GetProductsEventArgs, TransactionEventArgs and
 * GetTransactionHistoryEventArgs. Items are exposed three ways: as a read-only list, and in two
 * dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Provides access to the products of the store and to purchasing them.
    /// </summary>
    public interface IInAppPurchase
    {
        event EventHandler<OnReadyEventArgs> OnReady;

        event EventHandler<TransactionEventArgs> OnPurchaseWarning;

        event EventHandler<TransactionEventArgs> OnPurchaseCompleted;

        event EventHandler<TransactionEventArgs> OnPurchaseFailed;

        event EventHandler<TransactionEventArgs> OnPurchaseCancelled;

        event EventHandler<PurchaseRestoredEventArgs> OnPurchaseRestored;

        event EventHandler<TransactionEventArgs> OnPurchasePendingApproval;

        event EventHandler<GetProductsEventArgs> OnGetProducts;

        event EventHandler<GetTransactionHistoryEventArgs> OnGetTransactionHistory;

        ReadOnlyCollection<string> InvalidProductIds { get; }

        ReadOnlyCollection<PurchasableItem> PurchasableItems { get; }

        /// <summary>
        /// Two lookups over the same purchasable items: this one is keyed by item id, and the next
        /// is keyed by store product id.
        /// </summary>
        Dictionary<string, PurchasableItem> PurchasableItemsById { get; }

        Dictionary<string, PurchasableItem> PurchasableItemsByProductId { get; }

        bool IsInitialized { get; }

        /// <summary>
        /// The caller steps through the returned IEnumerator. OnResume and OnPause have the same
        /// form, while Destroy and RestorePurchases return void.
        /// </summary>
        IEnumerator Initialize();

        void Destroy();

        IEnumerator OnResume();

        IEnumerator OnPause();

        IEnumerator GetProducts();

        IEnumerator Purchase(PurchasableItem purchasableItem);

        IEnumerator Purchase(PurchaseRequest purchaseRequest);

        IEnumerator GetTransactionHistory(TransactionHistoryRequest transactionHistoryRequest);

        void RestorePurchases();

        void FinishTransaction(Transaction transaction);

        bool IsBillingSupported();
    }
}
