using Wellezo.Core.Util;

namespace Wellezo.Core.CustomCoroutines
{
    /// <summary>
    /// Joins the coroutine runner to the thread dispatcher and the engine adapter.
    /// </summary>
    public class CoroutinesPackage
    {
        public CoroutinesPackage(IThreadDispatcher threadDispatcher, UnityCoroutines adapter)
        {
            Coroutines = new Coroutines(threadDispatcher, adapter);
        }

        public Coroutines Coroutines { get; private set; }
    }
}
