/*
 * Runs actions, starts timers by a delay in seconds, and creates heartbeats; the dispatcher itself
 * is disposable.
 */
using System;

namespace Wellezo.Core.Util
{
    public interface IThreadDispatcher : IDisposable
    {
        void Invoke(Action action);

        ITimer StartTimer(float delaySeconds, Action action);

        IHeartBeat GenerateHeartBeat();
    }
}
