/// <summary>
/// What a coin purchase came to: filled in by CoinPurchaseProducts.tryPurchaseProductCR for the
/// caller to read once the coroutine is done.
/// </summary>
public class CPurchaseResult
{
	public CoinPurchaseProducts.PurchaseResult m_oPurchaseResult = CoinPurchaseProducts.PurchaseResult.None;

	// Real money the purchase took, in cents; coin purchases take none.
	public int m_nTotalPurchaseCents;
}
