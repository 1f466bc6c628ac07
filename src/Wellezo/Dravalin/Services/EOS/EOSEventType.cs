/*
 * The kind of a logged EOS event: View is 0 and Result is 1.
 */
namespace Wellezo.Dravalin.Services.EOS
{
    public enum EOSEventType
    {
        View,
        Result,
    }
}
