/*
 * The request method that the web and service request calls take; the implicit values run 0 to 3.
 */
namespace Wellezo.Core.Net
{
    public enum WebMethod
    {
        Get,
        Post,
        Put,
        Delete,
    };
}
