namespace Wellezo.Core.Net
{
    public interface INetStatus
    {
        /// <summary>
        /// Whether the device had a network connection at the last check.
        /// </summary>
        bool IsOnline { get; }

        void StartPeriodicCheck();
    }
}
