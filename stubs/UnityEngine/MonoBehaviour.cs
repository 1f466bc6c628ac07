// Stand-in for the game engine (UnityEngine): MonoBehaviour, written from the game's callers.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineCoroutines.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator e = EngineMessages.CallForEnumerator(this, methodName, value);
            return e != null ? EngineCoroutines.Start(this, e, methodName) : null;
        }
        public void StopCoroutine(Coroutine routine) { EngineCoroutines.Stop(this, c => c == routine); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineInvokes.Add(this, methodName, time, repeatRate); }
    }
}
