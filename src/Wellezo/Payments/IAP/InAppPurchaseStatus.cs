/*
 * Unknown is 0, Success 1 and Failed 2. The specific failures sit in negative thousands, from
 * -1000 to -5000; the -2100 value falls inside the -2000 band.
 */
namespace Wellezo.Payments.IAP
{
    public enum InAppPurchaseStatus
    {
        Unknown = 0,
        Success = 1,
        Failed = 2,
        InitializationError = -1000,
        ProductsNotFound = -2000,
        PurchasableItemNotFound = -2100,
        GetStoreProductFailure = -3000,
        ReceiptValidationError = -4000,
        PurchaseError = -5000
    }
}
