/*
 * Forwards string messages, delivered to public one-string methods on this MonoBehaviour, to the
 * Store of the InAppPurchase held by InAppPurchasePackage. Each handler drops the message when no
 * InAppPurchase exists, and purchase and restore messages are also dropped until it reports
 * IsInitialized.
 */
using UnityEngine;
using Wellezo.Payments.IAP;
using Wellezo.Core.ZLogger;
using Wellezo.Payments.IAP.Impl;
using Logger = Wellezo.Core.ZLogger.Logger;

class NativeMessageReceiver : MonoBehaviour
{
    private static readonly Logger logger = new Logger(typeof(NativeMessageReceiver));

    /// <summary>
    /// Re-read on each access. The cast throws InvalidCastException if the package holds another
    /// implementation, while a null passes through as null.
    /// </summary>
    private InAppPurchase InAppPurchase
    {
        get
        {
            InAppPurchase ipp = (InAppPurchase)InAppPurchasePackage.instance.InAppPurchase;
            return ipp;
        }
    }

    public void OnIAPInitializationCallback(string message)
    {
        if (InAppPurchase == null)
        {
            return;
        }
        InAppPurchase.Store.OnInitializationCallback(message);

    }

    public void OnIAPGetProductsCallback(string message)
    {
        if (InAppPurchase == null)
        {
           return;
        }
        InAppPurchase.Store.OnGetProductsCallback(message);
    }

    public void OnIAPPurchaseCallback(string message) 
    {
        if (InAppPurchase == null || !InAppPurchase.IsInitialized)
        {
            return;
        }
        InAppPurchase.Store.OnPurchaseCallback(message);
    }

    public void OnIAPRestorePurchaseCallback(string message) 
    {
        if (InAppPurchase == null || !InAppPurchase.IsInitialized)
        {
            return;
        }
        InAppPurchase.Store.OnRestorePurchaseCallback(message);
    }
}
