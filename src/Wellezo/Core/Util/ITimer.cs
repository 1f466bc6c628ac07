namespace Wellezo.Core.Util
{
    /// <summary>
    /// Interface for controlling the behavior of a timer started by a ThreadDispatcher's StartTimer.
    /// </summary>
    public interface ITimer
    {
        /// <summary>
        /// Calling this will cancel the timer before it fires.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Calling this will cancel and restart the timer so that it fires once the new specified time has elapsed.
        /// </summary>
        /// <param name="newTime">New time.</param>
        void RestartWithTime(float newTime);
    }
}
