namespace Wellezo.Core.Net
{
    /// <summary>
    /// The SDK's network layer: the web client and the device's network status.
    /// </summary>
    public interface INetPackage
    {
        IWebClient WebClient { get; }

        INetStatus NetStatus { get; }
    }
}
