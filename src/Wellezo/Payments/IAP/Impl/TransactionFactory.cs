/*
 * Builds Transaction objects, choosing the Amazon or Google Play subclass from the device and
 * giving each one the same queue, InAppPurchase, service and PurchaseRequests that were passed in
 * at construction.
 */
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.ZLogger;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Payments.IAP.Impl
{
    public class TransactionFactory
    {
        private ITransactionQueue transactionQueue;

        private InAppPurchase inAppPurchase;

        private IInAppPurchaseService service;

        PurchaseRequests purchaseRequests;

        public TransactionFactory(InAppPurchase inAppPurchase, ITransactionQueue transactionQueue, IInAppPurchaseService service, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.transactionQueue = transactionQueue;
            this.service = service;
            this.purchaseRequests = purchaseRequests;
        }

        public Transaction CreateTransaction()
        {
            // Any device where IsAmazon is false, whatever its platform, gets a
            // GooglePlayTransaction.
            if (Device.IsAmazon())
            {
                return new AmazonTransaction(transactionQueue, inAppPurchase, service, purchaseRequests);
            }
            return new GooglePlayTransaction(transactionQueue, inAppPurchase, service, purchaseRequests);
        }
    }
}
