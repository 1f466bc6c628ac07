using System;
using System.Collections.Generic;
using System.Threading;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Runs actions one after another, in the order given, on a thread of its own (e.g. for file
    /// IO). At most maxQueueSize actions wait; an Invoke beyond that is dropped. Dispose lets the
    /// queued actions finish and ends the thread; WaitToFinish blocks until it has ended.
    /// </summary>
    public class SingleThreadDispatcher : IDisposable
    {
        private readonly Queue<Action> actions = new Queue<Action>();
        private readonly int maxQueueSize;
        private readonly Thread thread;
        private bool disposed;

        public SingleThreadDispatcher(int maxQueueSize)
        {
            this.maxQueueSize = maxQueueSize;
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "SingleThreadDispatcher";
            thread.Start();
        }

        public void Invoke(Action action)
        {
            lock (actions)
            {
                if (disposed || actions.Count >= maxQueueSize)
                {
                    return;
                }
                actions.Enqueue(action);
                Monitor.Pulse(actions);
            }
        }

        public void Dispose()
        {
            lock (actions)
            {
                disposed = true;
                Monitor.Pulse(actions);
            }
        }

        public void WaitToFinish()
        {
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    while (actions.Count == 0 && !disposed)
                    {
                        Monitor.Wait(actions);
                    }
                    if (actions.Count == 0)
                    {
                        return;
                    }
                    action = actions.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
