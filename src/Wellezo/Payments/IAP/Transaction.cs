using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Payments.IAP.Impl;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A store's answer to a purchase. Save hands it on: a completed one is validated by the
    /// purchase service before the game hears of it, a failed or cancelled one is reported at once.
    /// </summary>
    public class Transaction
    {
        public enum TransactionState
        {
            Completed,
            Failed,
            Cancelled,
        }

        private readonly InAppPurchase inAppPurchase;
        private readonly IInAppPurchaseService inAppPurchaseService;
        private readonly PurchaseRequests purchaseRequests;

        /// <summary>
        /// The queue is the one that retries a failed Save; the store hands the transaction to it.
        /// </summary>
        public Transaction(ITransactionQueue transactionQueue, InAppPurchase inAppPurchase, IInAppPurchaseService inAppPurchaseService, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.inAppPurchaseService = inAppPurchaseService;
            this.purchaseRequests = purchaseRequests;
        }

        public string RequestId { get; set; }

        public TransactionState State { get; set; }

        public InAppPurchaseStatus Status { get; set; }

        public PurchasableItem PurchasableItem { get; set; }

        /// <summary>
        /// The store's id of the transaction (its order or receipt id).
        /// </summary>
        public string TransactionId { get; set; }

        public string ReceiptData { get; set; }

        public string Date { get; set; }

        public string ErrorMessage { get; set; }

        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Saves tried so far by the transaction queue.
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Throws when the purchase service can't be reached, so the caller can queue the
        /// transaction for another try. A receipt the service refuses fails the transaction.
        /// </summary>
        public IEnumerator Save()
        {
            switch (State)
            {
                case TransactionState.Completed:
                {
                    var response = new Ref<Dictionary<string, object>>();
                    yield return inAppPurchaseService.Validate(this, response);
                    if (response.Value.GetBool("success"))
                    {
                        Status = InAppPurchaseStatus.Success;
                        inAppPurchase.OnPurchaseCompletedEvent(this);
                    }
                    else
                    {
                        State = TransactionState.Failed;
                        Status = InAppPurchaseStatus.ReceiptValidationError;
                        ErrorMessage = response.Value.GetString("error_message", "Receipt validation failed");
                        inAppPurchase.OnPurchaseFailedEvent(this);
                    }
                    break;
                }
                case TransactionState.Cancelled:
                    DeleteRequest();
                    inAppPurchase.OnPurchaseCancelledEvent(this);
                    break;
                default:
                    DeleteRequest();
                    inAppPurchase.OnPurchaseFailedEvent(this);
                    break;
            }
        }

        /// <summary>
        /// A purchase that did not happen leaves nothing to match later.
        /// </summary>
        private void DeleteRequest()
        {
            if (RequestId != null)
            {
                purchaseRequests.Delete(request => request.RequestId == RequestId);
            }
        }

        /// <summary>
        /// Two transactions are the same when the store gave them the same id; without one, only
        /// the same object is.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Transaction;
            if (other == null || TransactionId == null)
            {
                return ReferenceEquals(this, obj);
            }
            return TransactionId == other.TransactionId;
        }

        public override int GetHashCode()
        {
            return TransactionId == null ? base.GetHashCode() : TransactionId.GetHashCode();
        }
    }
}
