/*
 * Failure codes for registering a device; the only specific one is PasswordTooShort (-3).
 */
namespace Wellezo.Dravalin.Services.Auth
{
    public enum RegisterDeviceError
    {
        Unknown = -1,
        InternalError = -2,
        PasswordTooShort = -3
    }
}
