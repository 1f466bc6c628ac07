using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Core.Tasks;
using Wellezo.Core.UnityUtil;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Runs work on the engine's main thread: actions handed to Invoke (from any thread) run in the
    /// next frame's Update of the SDK's hidden object, timers fire there once their time has passed,
    /// and heartbeats beat there every frame. It also becomes the scheduler that the SDK's task
    /// continuations (Wellezo.Core.Tasks) run on, so service callbacks reach the game on its own
    /// thread.
    /// </summary>
    public class UnityThreadDispatcher : IThreadDispatcher
    {
        private readonly Queue<Action> actions = new Queue<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private readonly List<HeartBeat> heartBeats = new List<HeartBeat>();
        private readonly int mainThreadId;
        private readonly HostBehaviour host;
        private readonly TaskScheduler scheduler;

        /// <summary>
        /// Must be created on the main thread.
        /// </summary>
        public UnityThreadDispatcher()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            host = HostBehaviour.Instance;
            host.FrameUpdate += Update;
            scheduler = new MainThreadScheduler(this);
            TaskUtil.ContinuationScheduler = scheduler;
        }

        public bool IsMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
        }

        public void Invoke(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
            }
        }

        public ITimer StartTimer(float delaySeconds, Action action)
        {
            var timer = new Timer(this, action);
            timer.RestartWithTime(delaySeconds);
            return timer;
        }

        public IHeartBeat GenerateHeartBeat()
        {
            var heartBeat = new HeartBeat(this);
            lock (heartBeats)
            {
                heartBeats.Add(heartBeat);
            }
            return heartBeat;
        }

        public void Dispose()
        {
            host.FrameUpdate -= Update;
            if (TaskUtil.ContinuationScheduler == scheduler)
            {
                TaskUtil.ContinuationScheduler = null;
            }
            lock (actions)
            {
                actions.Clear();
            }
        }

        private void Update()
        {
            HeartBeat[] beats;
            lock (heartBeats)
            {
                beats = heartBeats.ToArray();
            }
            foreach (var beat in beats)
            {
                Run(beat.Raise);
            }

            float now = Time.realtimeSinceStartup;
            var due = new List<Timer>();
            lock (timers)
            {
                for (int i = timers.Count - 1; i >= 0; i--)
                {
                    Timer timer = timers[i];
                    if (timer.FireTime < 0f)
                    {
                        timer.FireTime = now + timer.Delay;
                    }
                    if (now >= timer.FireTime)
                    {
                        timers.RemoveAt(i);
                        due.Insert(0, timer);
                    }
                }
            }
            foreach (var timer in due)
            {
                Run(timer.Action);
            }

            // Only what is queued now runs this frame; actions queued by these run next frame.
            int count;
            lock (actions)
            {
                count = actions.Count;
            }
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0)
                    {
                        break;
                    }
                    action = actions.Dequeue();
                }
                Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private class Timer : ITimer
        {
            private readonly UnityThreadDispatcher dispatcher;

            public Timer(UnityThreadDispatcher dispatcher, Action action)
            {
                this.dispatcher = dispatcher;
                Action = action;
            }

            public Action Action { get; private set; }

            public float Delay { get; private set; }

            /// <summary>
            /// Set on the first frame after a (re)start; negative until then.
            /// </summary>
            public float FireTime { get; set; }

            public void Cancel()
            {
                lock (dispatcher.timers)
                {
                    dispatcher.timers.Remove(this);
                }
            }

            public void RestartWithTime(float newTime)
            {
                lock (dispatcher.timers)
                {
                    Delay = newTime;
                    FireTime = -1f;
                    if (!dispatcher.timers.Contains(this))
                    {
                        dispatcher.timers.Add(this);
                    }
                }
            }
        }

        private class HeartBeat : IHeartBeat
        {
            private readonly UnityThreadDispatcher dispatcher;

            public HeartBeat(UnityThreadDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            event Action IHeartBeat.HeartBeat
            {
                add { Beat += value; }
                remove { Beat -= value; }
            }

            private event Action Beat;

            public void Raise()
            {
                Action handler = Beat;
                if (handler != null)
                {
                    handler();
                }
            }

            public void Dispose()
            {
                lock (dispatcher.heartBeats)
                {
                    dispatcher.heartBeats.Remove(this);
                }
            }
        }

        /// <summary>
        /// Task scheduler over the dispatcher: tasks queued to it run in a later Update; a task may
        /// run inline (e.g. when the main thread waits for it) only on the main thread.
        /// </summary>
        private class MainThreadScheduler : TaskScheduler
        {
            private readonly UnityThreadDispatcher dispatcher;

            public MainThreadScheduler(UnityThreadDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            protected override void QueueTask(Task task)
            {
                dispatcher.Invoke(() => TryExecuteTask(task));
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return dispatcher.IsMainThread && TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks()
            {
                return null;
            }
        }
    }
}
