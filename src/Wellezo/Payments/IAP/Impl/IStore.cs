/*
 * The contract for a store backend. Initialize and GetProducts return IEnumerator and pass their
 * results back through Ref arguments, because iterator methods cannot take out or ref parameters.
 * Four callback methods take raw string responses: for initialization, products, purchase and
 * restore.
 */
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Payments.IAP.Impl
{
    public interface IStore
    {
        IEnumerator Initialize(Ref<bool> refSuccess);

        bool PostInitialize();

        void Destroy();

        IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> refStoreProduct);

        void Purchase(PurchaseRequest purchaseRequest);

        void RestorePurchases();

        void FinishPurchase(Transaction transaction);

        void OnResume();

        void OnInitializationCallback(string response);

        void OnGetProductsCallback(string response);

        void OnPurchaseCallback(string response);

        void OnRestorePurchaseCallback(string response);

        bool IsBillingSupported();
    }
}
