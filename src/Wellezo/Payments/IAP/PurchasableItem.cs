using Wellezo.Payments.IAP.Impl;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A catalog product joined to the store's details of the same ProductId: what the game can
    /// buy.
    /// </summary>
    public class PurchasableItem
    {
        public PurchasableItem(CatalogProduct catalogProduct, StoreProduct storeProduct)
        {
            Id = catalogProduct.Id;
            GameSkuId = catalogProduct.GameSkuId;
            ProductId = catalogProduct.ProductId;
            Description = storeProduct.Description;
            DisplayPrice = storeProduct.DisplayPrice;
            Currency = storeProduct.Currency;
            PriceAmount = storeProduct.PriceAmount;
        }

        /// <summary>
        /// The catalog's id of the item.
        /// </summary>
        public string Id { get; private set; }

        public int GameSkuId { get; private set; }

        /// <summary>
        /// The store's id of the product.
        /// </summary>
        public string ProductId { get; private set; }

        public string Description { get; private set; }

        public string DisplayPrice { get; private set; }

        public string Currency { get; private set; }

        public decimal PriceAmount { get; private set; }
    }
}
