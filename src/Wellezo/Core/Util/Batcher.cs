/*
 * Holds a lock-guarded queue of CancelableJob wrappers, a count of batches in flight and the time
 * the next batch is due. A heartbeat tick or SendBatchImmediately takes jobs off the front, lets
 * OnBeforeBatch listeners cancel some, hands the rest to the runner and waits for its callback.
 * The callback frees the slot and, through FinishBatch, decides whether the jobs go back into the
 * queue. Dropped events are raised outside the lock, on the thread that dropped the job.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// Queues jobs and runs them in batches on the heartbeat: a batch goes out once
    /// BatchIntervalSeconds have passed since the last one (or at once through
    /// SendBatchImmediately), with at most MaxBatchSize jobs and MaxConcurrentBatches batches in
    /// flight. The runner's callback decides whether the batch is retried; retried jobs go back to
    /// the front of the queue. Add may be called from any thread.
    /// </summary>
    public class Batcher<T>
    {
        public event EventHandler<JobBatchEventArgs<T>> OnBeforeBatch;

        public event EventHandler<JobDroppedEventArgs<T>> OnJobDropped;

        /// <summary>
        /// Always the retry-type form; the bool constructor adapts its delegate into it.
        /// </summary>
        private readonly RunJobRetryTypeDelegate<T> runJobs;
        private readonly BatcherSettings settings;
        private readonly LinkedList<CancelableJob<T>> queue = new LinkedList<CancelableJob<T>>();
        private readonly object sync = new object();
        /// <summary>
        /// Batches handed to the runner whose callback hasn't come yet; guarded by sync.
        /// </summary>
        private int runningBatches;
        /// <summary>
        /// Realtime seconds, not scaled game time, so pausing or slowing the game doesn't delay
        /// batches.
        /// </summary>
        private float nextBatchTime;

        /// <summary>
        /// True from the runner becomes CountedRetry and false becomes None, so a job retried this
        /// way is dropped once it has failed more than MaxRetries times.
        /// </summary>
        public Batcher(IHeartBeat heartBeat, RunJobRetryDelegate<T> runJobs, BatcherSettings settings)
            : this(heartBeat, (jobs, callback) => runJobs(jobs, retry => callback(retry ? BatchRetryType.CountedRetry : BatchRetryType.None)), settings)
        {
        }

        public Batcher(IHeartBeat heartBeat, RunJobRetryTypeDelegate<T> runJobs, BatcherSettings settings)
        {
            this.runJobs = runJobs;
            this.settings = settings;
            // The first batch waits one full interval after construction unless
            // SendBatchImmediately is called.
            nextBatchTime = Time.realtimeSinceStartup + settings.BatchIntervalSeconds;
            heartBeat.HeartBeat += HandleHeartBeat;
        }

        public void Add(T job)
        {
            Add(new T[] { job });
        }

        public void Add(IEnumerable<T> jobs)
        {
            var dropped = new List<CancelableJob<T>>();
            lock (sync)
            {
                foreach (T job in jobs)
                {
                    queue.AddLast(new CancelableJob<T>(job));
                }
                // Overflow drops the oldest jobs first; e.g. with MaxQueuedJobs 100, 98 queued
                // plus 5 new leaves 100 and drops the 3 oldest. Adding more than the limit in one
                // call drops some of the new jobs too.
                while (queue.Count > settings.MaxQueuedJobs)
                {
                    dropped.Add(queue.First.Value);
                    queue.RemoveFirst();
                }
            }
            // Events are raised after the lock is released, so handlers don't run while holding
            // the queue lock.
            foreach (var job in dropped)
            {
                RaiseDropped(job, JobDroppedCause.QueueSizeExceeded);
            }
        }

        /// <summary>
        /// Sends a batch now instead of waiting for the interval.
        /// </summary>
        public void SendBatchImmediately()
        {
            SendBatch();
        }

        private void HandleHeartBeat()
        {
            if (Time.realtimeSinceStartup < nextBatchTime)
            {
                return;
            }
            SendBatch();
        }

        private void SendBatch()
        {
            var batch = new List<CancelableJob<T>>();
            lock (sync)
            {
                // The interval restarts on every attempt, even one that sends nothing because the
                // queue is empty or MaxConcurrentBatches are in flight, so the next try waits a
                // full interval.
                nextBatchTime = Time.realtimeSinceStartup + settings.BatchIntervalSeconds;
                if (queue.Count == 0 || runningBatches >= settings.MaxConcurrentBatches)
                {
                    return;
                }
                while (queue.Count > 0 && batch.Count < settings.MaxBatchSize)
                {
                    batch.Add(queue.First.Value);
                    queue.RemoveFirst();
                }
                // Counted under the same lock that took the jobs, so two callers can't both pass
                // the concurrency check for one free slot.
                runningBatches++;
            }

            if (OnBeforeBatch != null)
            {
                // Listeners may set IsCanceled and CancelReason on any job in the list; they run
                // on the thread that is sending the batch.
                OnBeforeBatch(this, new JobBatchEventArgs<T>(batch));
            }

            var live = new List<CancelableJob<T>>(batch.Count);
            foreach (var job in batch)
            {
                if (job.IsCanceled)
                {
                    // Canceled jobs are dropped here and never reach the runner or the retry
                    // logic.
                    RaiseDropped(job, JobDroppedCause.Canceled);
                }
                else
                {
                    live.Add(job);
                }
            }
            if (live.Count == 0)
            {
                // When every job was canceled, the slot is freed without calling the runner.
                lock (sync)
                {
                    runningBatches--;
                }
                return;
            }

            var jobs = new List<T>(live.Count);
            foreach (var job in live)
            {
                jobs.Add(job.Job);
            }
            // Belongs to this batch alone; it is read and set under sync.
            bool done = false;
            runJobs(jobs, retryType =>
            {
                lock (sync)
                {
                    // A runner that calls back twice only finishes the batch once.
                    if (done)
                    {
                        return;
                    }
                    done = true;
                    runningBatches--;
                }
                // Runs outside the lock; only the live jobs can be requeued, and canceled ones
                // stay dropped.
                FinishBatch(live, retryType);
            });
        }

        private void FinishBatch(List<CancelableJob<T>> jobs, BatchRetryType retryType)
        {
            if (retryType == BatchRetryType.None)
            {
                // None means the batch is finished and its jobs are released.
                return;
            }
            var dropped = new List<CancelableJob<T>>();
            lock (sync)
            {
                // Walk backwards so the jobs keep their order at the front of the queue.
                for (int i = jobs.Count - 1; i >= 0; i--)
                {
                    var job = jobs[i];
                    // Only CountedRetry counts. E.g. with MaxRetries 3, failures 1 to 3 requeue
                    // the job and the 4th makes Retries 4 and drops it, so the job runs at most 4
                    // times. A retry type other than None or CountedRetry requeues without
                    // counting.
                    if (retryType == BatchRetryType.CountedRetry && ++job.Retries > settings.MaxRetries)
                    {
                        dropped.Add(job);
                    }
                    else
                    {
                        // AddFirst does not trim to MaxQueuedJobs; the next Add that overflows
                        // drops from the front, where these jobs now are.
                        queue.AddFirst(job);
                    }
                }
            }
            // The loop collected the jobs last to first; reversing raises the events in batch
            // order.
            dropped.Reverse();
            foreach (var job in dropped)
            {
                RaiseDropped(job, JobDroppedCause.MaxRetriesReached);
            }
        }

        private void RaiseDropped(CancelableJob<T> job, JobDroppedCause cause)
        {
            if (OnJobDropped != null)
            {
                // Passes the job's CancelReason whatever the cause; it stays null unless something
                // set it.
                OnJobDropped(this, new JobDroppedEventArgs<T>(job.Job, cause, job.CancelReason));
            }
        }
    }
}
