using System;
using System.Threading;
using System.Threading.Tasks;
using Wellezo.Core.Util;

namespace Wellezo.Core.Tasks
{
    /// <summary>
    /// Continuation helpers for the services' tasks. Continuations run on ContinuationScheduler
    /// (the engine's main thread once a UnityThreadDispatcher exists, else the thread pool), never
    /// inline on the thread that completed the task.
    /// Callback always runs the callback. CallbackAndForwardErrors runs it only for a task that ran
    /// to completion: a faulted or canceled task is passed on as it is, and an exception the
    /// callback throws faults the returned task. A callback that returns a task is unwrapped.
    /// </summary>
    public static class TaskUtil
    {
        public static TaskScheduler ContinuationScheduler { get; set; }

        private static TaskScheduler Scheduler
        {
            get { return ContinuationScheduler ?? TaskScheduler.Default; }
        }

        public static Task Callback(this Task task, Action<Task> callback)
        {
            return task.ContinueWith(callback, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
        }

        public static Task Callback<T>(this Task<T> task, Action<Task<T>> callback)
        {
            return task.ContinueWith(callback, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
        }

        public static Task<TResult> Callback<T, TResult>(this Task<T> task, Func<Task<T>, TResult> callback)
        {
            return task.ContinueWith(callback, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
        }

        public static Task<TResult> CallbackAndForwardErrors<T, TResult>(this Task<T> task, Func<Task<T>, TResult> callback)
        {
            var source = new TaskCompletionSource<TResult>();
            task.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    try
                    {
                        source.SetResult(callback(t));
                    }
                    catch (Exception e)
                    {
                        source.SetException(e);
                    }
                }
            }, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
            return source.Task;
        }

        public static Task<TResult> CallbackAndForwardErrors<T, TResult>(this Task<T> task, Func<Task<T>, Task<TResult>> callback)
        {
            var source = new TaskCompletionSource<TResult>();
            task.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    Unwrap(() => callback(t), source);
                }
            }, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
            return source.Task;
        }

        public static Task CallbackAndForwardErrors<T>(this Task<T> task, Func<Task<T>, Task> callback)
        {
            var source = new TaskCompletionSource<bool>();
            task.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    Unwrap(() => callback(t), source);
                }
            }, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
            return source.Task;
        }

        public static Task<TResult> CallbackAndForwardErrors<TResult>(this Task task, Func<Task, Task<TResult>> callback)
        {
            var source = new TaskCompletionSource<TResult>();
            task.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    Unwrap(() => callback(t), source);
                }
            }, CancellationToken.None, TaskContinuationOptions.None, Scheduler);
            return source.Task;
        }

        /// <summary>
        /// Marks the result as deliberately ignored once the task is done, and observes a fault so
        /// that it isn't reported as unobserved.
        /// </summary>
        public static Task<T> DiscardErrors<T>(this Task<T> task) where T : Result
        {
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    var observed = t.Exception;
                }
                else if (!t.IsCanceled && t.Result != null)
                {
                    t.Result.DiscardErrors();
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return task;
        }

        /// <summary>
        /// Passes a fault or cancel of task on to source; true when task ran to completion.
        /// </summary>
        private static bool Forward<TResult>(Task task, TaskCompletionSource<TResult> source)
        {
            if (task.IsFaulted)
            {
                source.SetException(task.Exception.InnerExceptions);
                return false;
            }
            if (task.IsCanceled)
            {
                source.SetCanceled();
                return false;
            }
            return true;
        }

        private static void Unwrap<TResult>(Func<Task<TResult>> start, TaskCompletionSource<TResult> source)
        {
            Task<TResult> inner;
            try
            {
                inner = start();
            }
            catch (Exception e)
            {
                source.SetException(e);
                return;
            }
            inner.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    source.SetResult(t.Result);
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private static void Unwrap(Func<Task> start, TaskCompletionSource<bool> source)
        {
            Task inner;
            try
            {
                inner = start();
            }
            catch (Exception e)
            {
                source.SetException(e);
                return;
            }
            inner.ContinueWith(t =>
            {
                if (Forward(t, source))
                {
                    source.SetResult(true);
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }
    }
}
