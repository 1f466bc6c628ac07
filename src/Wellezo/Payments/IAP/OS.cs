/*
 * The operating system the purchase runs on; Unknown is the last member (4).
 */
namespace Wellezo.Payments.IAP
{
    public enum OS
    {
        IOS,
        Android,
        Web,
        Windows,
        Unknown,
    }
}
