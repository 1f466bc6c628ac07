namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Retries saving transactions whose first save failed.
    /// </summary>
    public interface ITransactionQueue
    {
        void Start();

        void Stop();

        void Enqueue(Transaction transaction);
    }
}
