/*
 * Carries one Transaction to event handlers; it is set once, at construction.
 */
using System;

namespace Wellezo.Payments.IAP
{
    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(Transaction transaction)
        {
            Transaction = transaction;
        }

        public Transaction Transaction { get; private set; }
    }
}
