using System;
using System.Collections;

namespace Wellezo.Core.CustomCoroutines
{
    public static class CoroutineExtensions
    {
        /// <summary>
        /// Wraps a routine in a CustomCoroutine (not yet started) whose exceptions go to handler.
        /// </summary>
        public static CustomCoroutine TryCatch(this IEnumerator routine, Action<Exception> handler)
        {
            return new CustomCoroutine(routine).TryCatch(handler);
        }

        public static CustomCoroutine TryCatch<E>(this IEnumerator routine, Action<E> handler) where E : Exception
        {
            return new CustomCoroutine(routine).TryCatch(handler);
        }
    }
}
