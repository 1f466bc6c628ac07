using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Core.CustomCoroutines
{
    /// <summary>
    /// Starts CustomCoroutines on the engine's main thread (through the thread dispatcher, so Begin
    /// may be called from any thread and a TryCatch added right after Begin is in place before the
    /// first step) and keeps track of the running ones.
    /// </summary>
    public class Coroutines
    {
        private readonly IThreadDispatcher threadDispatcher;
        private readonly UnityCoroutines adapter;
        private readonly List<CustomCoroutine> running = new List<CustomCoroutine>();

        public Coroutines(IThreadDispatcher threadDispatcher, UnityCoroutines adapter)
        {
            this.threadDispatcher = threadDispatcher;
            this.adapter = adapter;
        }

        /// <summary>
        /// The coroutine whose step is running right now, if any.
        /// </summary>
        internal CustomCoroutine CurrentCoroutine { get; set; }

        public CustomCoroutine Begin(IEnumerator routine)
        {
            CustomCoroutine coroutine = routine as CustomCoroutine ?? new CustomCoroutine(routine);
            coroutine.Attach(this);
            lock (running)
            {
                running.Add(coroutine);
            }
            threadDispatcher.Invoke(() =>
            {
                if (!coroutine.IsDone)
                {
                    adapter.Start(coroutine);
                }
            });
            return coroutine;
        }

        /// <summary>
        /// Called from inside a coroutine: stops every other running coroutine of the same routine
        /// (the same iterator method), so only the calling one goes on.
        /// </summary>
        public void Exclusive()
        {
            CustomCoroutine current = CurrentCoroutine;
            if (current == null)
            {
                return;
            }
            List<CustomCoroutine> others;
            lock (running)
            {
                others = running.FindAll(c => c != current && c.RootType == current.RootType);
            }
            foreach (var other in others)
            {
                other.Stop();
            }
        }

        internal void Remove(CustomCoroutine coroutine)
        {
            lock (running)
            {
                running.Remove(coroutine);
            }
        }
    }
}
