/*
 * Carries the outcome of a transaction history request to event handlers, built only through its
 * two factories because the constructor is private.
 */
using System;
using System.Collections.ObjectModel;

namespace Wellezo.Payments.IAP
{
	public class GetTransactionHistoryEventArgs : EventArgs
	{
		public InAppPurchaseStatus Status { get; private set; }
		public string ErrorMessage { get; private set; }
		public ReadOnlyCollection<TransactionHistory> TransactionsHistory { get; private set; }

		private GetTransactionHistoryEventArgs()
		{}
		
		public static GetTransactionHistoryEventArgs CreateSuccess(
			ReadOnlyCollection<TransactionHistory> transactionsHistory)
		{
			return new GetTransactionHistoryEventArgs
			{
				Status = InAppPurchaseStatus.Success,
				TransactionsHistory = transactionsHistory
			};
		}
		
		/// <summary>
		/// The caller's status is stored as given and TransactionsHistory stays null, so handlers
		/// need to read Status before touching the list.
		/// </summary>
		public static GetTransactionHistoryEventArgs CreateFailure(
			InAppPurchaseStatus status,
			string errorMessage)
		{
			return new GetTransactionHistoryEventArgs
			{
				Status = status,
				ErrorMessage = errorMessage
			};
		}
	}
}
