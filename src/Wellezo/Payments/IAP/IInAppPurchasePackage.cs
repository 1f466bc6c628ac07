/*
 * Pairs the purchase API with its settings for the code that holds the package.
 */
namespace Wellezo.Payments.IAP
{
    public interface IInAppPurchasePackage
    {
        IInAppPurchase InAppPurchase { get; }

        InAppPurchaseSettings Settings { get; }
    }
}
