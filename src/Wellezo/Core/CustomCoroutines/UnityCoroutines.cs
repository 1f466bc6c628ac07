using System.Collections;
using UnityEngine;
using Wellezo.Core.UnityUtil;

namespace Wellezo.Core.CustomCoroutines
{
    /// <summary>
    /// Runs coroutines as engine coroutines on the SDK's hidden object, so the engine's own yield
    /// instructions (WaitForSeconds, WaitForEndOfFrame, ...) work inside them.
    /// </summary>
    public class UnityCoroutines
    {
        private readonly HostBehaviour host;

        private UnityCoroutines(HostBehaviour host)
        {
            this.host = host;
        }

        public static UnityCoroutines CreateAdapter()
        {
            return new UnityCoroutines(HostBehaviour.Instance);
        }

        public Coroutine Start(IEnumerator routine)
        {
            return host.StartCoroutine(routine);
        }
    }
}
