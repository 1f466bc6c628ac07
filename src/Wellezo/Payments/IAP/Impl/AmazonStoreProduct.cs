/*
 * Amazon store product that is valid only when its id, name, description and price are all
 * non-null.
 */
namespace Wellezo.Payments.IAP.Impl
{
	public class AmazonStoreProduct : StoreProduct
	{
		public AmazonStoreProduct()
		{
		}

		public override bool IsValid()
		{
			return ProductId != null && Name != null && Description != null && DisplayPrice != null;
		}
	}
}
