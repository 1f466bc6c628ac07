using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The purchase services: risk screening, product details, receipt validation, failed
    /// purchases and the transaction history. Answers are written into the refs.
    /// </summary>
    public interface IInAppPurchaseService
    {
        IEnumerator Screen(PurchasableItem item, Ref<Dictionary<string, object>> response);

        IEnumerator GetProducts(List<string> productIds, Ref<Dictionary<string, object>> response);

        IEnumerator Validate(Transaction transaction, Ref<Dictionary<string, object>> response);

        IEnumerator Failed(Transaction transaction);

        IEnumerator GetTransactionHistory(int page, int perPage, Ref<Dictionary<string, object>> transactionHistoryRef);
    }
}
