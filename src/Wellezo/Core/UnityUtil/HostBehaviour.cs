using System;
using UnityEngine;

namespace Wellezo.Core.UnityUtil
{
    /// <summary>
    /// The SDK's own hidden object in the scene: it survives scene loads, tells its listeners
    /// about every frame on the engine's main thread and hosts the SDK's coroutines. Instance
    /// makes a new one when there is none (or the last one was destroyed).
    /// </summary>
    public class HostBehaviour : MonoBehaviour
    {
        private static HostBehaviour instance;

        /// <summary>
        /// Raised from Update, once a frame.
        /// </summary>
        public event Action FrameUpdate;

        public static HostBehaviour Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject host = new GameObject("WellezoSdkHost");
                    DontDestroyOnLoad(host);
                    instance = host.AddComponent<HostBehaviour>();
                }
                return instance;
            }
        }

        private void Update()
        {
            Action handler = FrameUpdate;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
