/*
 * The storefront that handles a purchase; Unknown is the last member (5).
 */
namespace Wellezo.Payments.IAP
{
    public enum Store
    {
        Apple,
        GooglePlay,
        Amazon,
        Facebook,
        Microsoft,
        Unknown,
    }
}
