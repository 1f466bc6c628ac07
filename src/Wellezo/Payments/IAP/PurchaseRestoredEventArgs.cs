using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Raised when the store has answered a restore; Status tells whether it could.
    /// </summary>
    public class PurchaseRestoredEventArgs : EventArgs
    {
        public PurchaseRestoredEventArgs(bool status)
        {
            Status = status;
        }

        public bool Status { get; private set; }
    }
}
