using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// One past purchase as the purchase service lists it.
    /// </summary>
    public class TransactionHistory
    {
        public string TransactionId { get; set; }

        public string os { get; set; }

        public string ProductId { get; set; }

        public DateTime TransactionDate { get; set; }
    }
}
