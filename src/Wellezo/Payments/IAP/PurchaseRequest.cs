using System;
using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A purchase the game asked for, kept until its transaction is finished so that a late store
    /// answer can still be matched to it.
    /// </summary>
    public class PurchaseRequest
    {
        /// <summary>
        /// After this long a pending request no longer blocks a new one for the same product.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);

        public PurchaseRequest(string requestId, PurchasableItem purchasableItem, Dictionary<string, object> metadata)
        {
            RequestId = requestId;
            PurchasableItem = purchasableItem;
            Metadata = metadata;
        }

        public static PurchaseRequest CreateRequest(PurchasableItem purchasableItem)
        {
            return new PurchaseRequest(Guid.NewGuid().ToString(), purchasableItem, new Dictionary<string, object>());
        }

        public string RequestId { get; private set; }

        public PurchasableItem PurchasableItem { get; private set; }

        public Dictionary<string, object> Metadata { get; set; }

        public DateTime StartTime { get; set; }

        public bool HasTimeout()
        {
            return DateTime.Now - StartTime > Timeout;
        }
    }
}
