/*
 * Holds one product's store details and decides whether they are complete enough to use.
 */
namespace Wellezo.Payments.IAP.Impl
{
    public class StoreProduct
    {
        public string ProductId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string DisplayPrice { get; set; }

        public string Currency { get; set; }

        public decimal PriceAmount { get; set; }

        /// <summary>
        /// On Amazon only the four text fields must be non-null. Elsewhere Currency is required as
        /// well and PriceAmount must be above zero, so a price of 0m is invalid.
        /// </summary>
        public virtual bool IsValid()
        {
            if (Device.IsAmazon())
            {
                return ProductId != null && Name != null && Description != null && DisplayPrice != null;
            }
            return ProductId != null && Name != null && Description != null && DisplayPrice != null && Currency != null && PriceAmount > 0m;
        }
    }
}
