/*
 * Carries the outcome of a product lookup to event handlers, and since the constructor is private
 * only the two factories build it. CreateSuccess sets Success and the items, leaving ErrorMessage
 * null; CreateFailure sets the given status and message, leaving the items null.
 */
using System;
using System.Collections.ObjectModel;

namespace Wellezo.Payments.IAP
{
	public class GetProductsEventArgs : EventArgs
	{
		public InAppPurchaseStatus Status { get; private set; }
		public string ErrorMessage { get; private set; }
		public ReadOnlyCollection<PurchasableItem> PurchasableItems { get; private set; }

		private GetProductsEventArgs()
		{
		}
		
		public static GetProductsEventArgs CreateSuccess(
			ReadOnlyCollection<PurchasableItem> purchasableItems)
		{
			return new GetProductsEventArgs
			{
				Status = InAppPurchaseStatus.Success,
				PurchasableItems = purchasableItems
			};
		}
		
		public static GetProductsEventArgs CreateFailure(
			InAppPurchaseStatus status,
			string errorMessage)
		{
			return new GetProductsEventArgs
			{
				Status = status,
				ErrorMessage = errorMessage
			};
		}
	}
}
