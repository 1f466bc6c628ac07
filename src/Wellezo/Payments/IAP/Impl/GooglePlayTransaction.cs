namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Adds the store's signature of the receipt, and the token that consumes the purchase.
    /// </summary>
    public class GooglePlayTransaction : Transaction
    {
        public GooglePlayTransaction(ITransactionQueue transactionQueue,
            InAppPurchase inAppPurchase,
            IInAppPurchaseService inAppPurchaseService,
            PurchaseRequests purchaseRequests) : base(transactionQueue, inAppPurchase, inAppPurchaseService, purchaseRequests) {}

        public string Signature { get; internal set; }

        public string PurchaseToken { get; internal set; }
    }
}
