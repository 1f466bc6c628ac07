/*
 * Iterator methods cannot take out parameters, so the products are passed back through the Ref
 * argument.
 */
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;

namespace Wellezo.Payments.IAP.Impl
{
    public interface ICatalogService
    {
        IEnumerator GetProducts(Ref<List<CatalogProduct>> refCatalogProducts);
    }
}
