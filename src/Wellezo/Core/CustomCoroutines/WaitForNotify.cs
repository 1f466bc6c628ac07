using System.Collections;

namespace Wellezo.Core.CustomCoroutines
{
    /// <summary>
    /// Yield it from a coroutine to wait until some other code (e.g. a native callback, on any
    /// thread) calls Notify.
    /// </summary>
    public class WaitForNotify : IEnumerator
    {
        private volatile bool notified;

        public bool IsNotified
        {
            get { return notified; }
        }

        public void Notify()
        {
            notified = true;
        }

        public object Current
        {
            get { return null; }
        }

        /// <summary>
        /// Keeps the coroutine waiting (true) until notified.
        /// </summary>
        public bool MoveNext()
        {
            return !notified;
        }

        public void Reset()
        {
            notified = false;
        }
    }
}
