using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Result of initializing the purchase client; a failure carries a message and a hint on what
    /// to check.
    /// </summary>
    public class OnReadyEventArgs : EventArgs
    {
        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public string Suggestion { get; private set; }

        private OnReadyEventArgs()
        {
        }

        public static OnReadyEventArgs CreateSuccess()
        {
            return new OnReadyEventArgs { Status = InAppPurchaseStatus.Success };
        }

        public static OnReadyEventArgs CreateFailure(InAppPurchaseStatus status, string errorMessage, string suggestion)
        {
            return new OnReadyEventArgs { Status = status, ErrorMessage = errorMessage, Suggestion = suggestion };
        }
    }
}
