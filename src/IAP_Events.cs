/*
 * Event payloads that IAPManager raises through ZEventSystem. They cover a warning for the product
 * being bought, the end of a purchase, and two data-free signals: store detection finished and
 * product info changed.
 */
using IAPProd = IAPManager.zIAPProduct;

public class IAPPurchaseCompleteWarningEvent : ZGameEvent
{
    public IAPPurchaseCompleteWarningEvent(IAPProd oProduct)
    {
        Product = oProduct;
    }

    public IAPProd Product { get; private set; }
}

public class IAPPurchaseEvent : ZGameEvent
{
    public IAPPurchaseEvent(IAPProd oProduct, IAPManager.PurchaseStatus eStatus, string sOrderID, string sError)
    {
        Product = oProduct;
        Status = eStatus;
        // IAPManager fills this with the transaction's receipt data.
        OrderID = sOrderID;
        Error = sError;
    }

    public IAPProd Product { get; private set; }

    public IAPManager.PurchaseStatus Status { get; private set; }

    public string OrderID { get; private set; }

    public string Error { get; private set; }
}

public class IAPHasStoreInfoEvent : ZGameEvent
{
}

public class IAPInfoUpdatedEvent : ZGameEvent
{
}
