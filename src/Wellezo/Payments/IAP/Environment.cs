/*
 * The purchase environment, from Development (0) to Production (3) in declaration order.
 */
namespace Wellezo.Payments.IAP
{
    public enum Environment
    {
        Development,
        Staging,
        Smoke,
        Production,
    }
}
