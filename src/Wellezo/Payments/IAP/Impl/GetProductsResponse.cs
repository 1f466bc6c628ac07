using System.Collections.Generic;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// A store's answer to a products query: the valid products and those it could not use.
    /// </summary>
    public class GetProductsResponse
    {
        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public List<StoreProduct> StoreProducts { get; private set; }

        public List<StoreProduct> InvalidStoreProducts { get; private set; }

        /// <summary>
        /// Only the two factories build a response, so Status always matches which fields are
        /// filled.
        /// </summary>
        private GetProductsResponse()
        {
        }

        /// <summary>
        /// The lists are stored as given, not copied.
        /// </summary>
        public static GetProductsResponse CreateResponse(List<StoreProduct> storeProducts, List<StoreProduct> invalidStoreProducts)
        {
            return new GetProductsResponse
            {
                Status = InAppPurchaseStatus.Success,
                StoreProducts = storeProducts,
                InvalidStoreProducts = invalidStoreProducts
            };
        }

        /// <summary>
        /// The product lists stay null here, so check Status before reading them.
        /// </summary>
        public static GetProductsResponse CreateFailureResponse(string errorMessage)
        {
            return new GetProductsResponse
            {
                Status = InAppPurchaseStatus.GetStoreProductFailure,
                ErrorMessage = errorMessage
            };
        }
    }
}
