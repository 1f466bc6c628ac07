/*
 * Transaction that adds the Amazon user id and sandbox flag, which AmazonStore fills in when a
 * successful purchase callback matches a known product.
 */
using Wellezo.Payments.Database;

namespace Wellezo.Payments.IAP.Impl
{
	public class AmazonTransaction : Transaction
	{
		public AmazonTransaction(ITransactionQueue transactionQueue, 
			InAppPurchase inAppPurchase, 
			IInAppPurchaseService inAppPurchaseService,
			PurchaseRequests purchaseRequests) : base(transactionQueue, inAppPurchase, inAppPurchaseService, purchaseRequests) {}

		public string UserId { get; internal set; }
		
		public bool Sandbox { get; internal set; }
	}
}
