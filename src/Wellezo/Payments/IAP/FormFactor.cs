/*
 * The device form factor, with Unknown as the last member (3).
 */
namespace Wellezo.Payments.IAP
{
    public enum FormFactor
    {
        Phone,
        Tablet,
        Universal,
        Unknown,
    }
}
