/*
 * Declares two Adjust environments. Sandbox is value 0, so it is the default.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }
}
