namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Which page of the transaction history to get; the service starts at page 1 and gives at
    /// most 100 a page.
    /// </summary>
    public class TransactionHistoryRequest
    {
        public TransactionHistoryRequest(int page, int perPage)
        {
            Page = page;
            PerPage = perPage;
        }

        public int Page { get; set; }

        public int PerPage { get; set; }
    }
}
