/*
 * Retries saving transactions in the background. Enqueue adds a transaction under a lock, and one
 * long-running coroutine, built once in the constructor and begun by Start, waits an initial delay
 * and then, every retry interval, drains a snapshot of the queue and begins Save on each
 * transaction. A failed save re-enqueues the transaction until its RetryCount reaches
 * TransactionMaxRetries, so the retry lands in the next pass. Failures are reported through
 * LogService.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.ZLogger;
using Wellezo.Payments.IAP;
using UnityEngine;
using Logger = Wellezo.Core.ZLogger.Logger;

public class TransactionQueue : ITransactionQueue
{
    private Queue<Transaction> queue;

    private readonly Coroutines coroutines;

    private CustomCoroutine processCoroutine;

    private InAppPurchaseSettings settings;

    private static readonly Logger logger = new Logger(typeof(TransactionQueue));

    public TransactionQueue(Coroutines coroutines, InAppPurchaseSettings settings)
    {
        this.coroutines = coroutines;
        queue = new Queue<Transaction>();
        // This wrapped coroutine is the one Start begins and Stop checks.
        processCoroutine = Process().TryCatch( e =>
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("code", "retrying_transaction_failed");
            data.Add("message", e.Message);
            data.Add("stacktrace", e.StackTrace);
            LogService.Error(data);
        });
        this.settings = settings;
    }

    public void Start()
    {
        coroutines.Begin(processCoroutine);
    }

    public void Stop()
    {
        if (processCoroutine.Started)
        {
            processCoroutine.Stop();
        }
        else
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("code", "stop_transaction_queue_failed");
            data.Add("message", "transaction_queue_was_not_started");
            LogService.Warn(data);
        }
    }

    public void Enqueue(Transaction transaction)
    {
        lock (queue)
        {
            // Contains uses Transaction's equality, so a transaction already waiting is not added
            // twice. One whose save is currently running is no longer in the queue and can be
            // added again.
            if (queue.Contains(transaction))
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("code", "transaction_queue_enqueue_failed");
                data.Add("message", "transaction_is_already_in_queue");
                LogService.Warn(data);
                return;
            }
            queue.Enqueue(transaction);
        }
    }

    public IEnumerator Process()
    {
        coroutines.Exclusive(); 
        yield return new WaitForSeconds(settings.TransactionRetryInitialDelay);

        while (true)
        {
            Queue<Transaction> tempTransactions;
            lock (queue)
            {
                // Snapshot and clear under the lock, so transactions enqueued during this pass,
                // including retries from failed saves, wait for the next pass instead of changing
                // the collection being drained.
                tempTransactions = new Queue<Transaction>(queue);
                queue.Clear();
            }

            while (tempTransactions.Count > 0)
            {
                var transaction = tempTransactions.Dequeue();
                // Counted before the save starts. For a transaction starting at 0 with
                // TransactionMaxRetries of 3, attempts run at counts 1, 2 and 3; a failure at 3
                // fails the 3 < 3 check and is not re-enqueued.
                transaction.RetryCount++;
                // Each save is begun as its own coroutine and not awaited, so all saves in a pass
                // run side by side and the loop goes straight on to the interval wait.
                coroutines.Begin(transaction.Save()).TryCatch((e) =>
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("code", "saving_transaction_failure");
                    data.Add("message", e.Message);
                    data.Add("stacktrace", e.StackTrace);
                    LogService.Warn(data);

                    if (transaction.RetryCount < settings.TransactionMaxRetries)
                    {
                        Enqueue(transaction);
                    }
                    else
                    {
                        data = new Dictionary<string, object>();
                        data.Add("code", "saving_transaction_permanent_failure");
                        data.Add("message", "maximum_retries_exceeded");
                        LogService.Warn(data);
                    }
                });
            }
            yield return new WaitForSeconds(settings.TransactionRetryInterval);
        }
    }
}
