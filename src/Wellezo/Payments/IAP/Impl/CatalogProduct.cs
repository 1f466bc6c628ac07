/*
 * Holds one entry of the downloaded product catalog; IsValid accepts it only with a non-null Id
 * and ProductId and a positive GameSkuId, and CatalogService drops entries that fail.
 */
using System.Collections.Generic;

namespace Wellezo.Payments.IAP.Impl
{
	public class CatalogProduct
	{
		public string Id { get; set; }
		public int GameSkuId { get; set; }
		public string ProductId { get; set; }
		public string Category { get; set; }
		public string ImageUrl { get; set; }
		public int Priority { get; set; }
		public List<string> Tags { get; set; }
		public Dictionary<string, object> Metadata { get; set; }
		public Dictionary<string, long> Adjustments { get; set; }

		public bool IsValid()
		{
			return Id != null 
				&& GameSkuId > 0 
				&& ProductId != null;
		}
	}
}
