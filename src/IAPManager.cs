/*
 * Holds the catalogue of in-app products, fills in store details from zmeco inventory results,
 * applies game-config overrides, and runs one purchase at a time. purchaseIAP stores the current
 * product and callback, starts a keep-alive service, and hands off to zmeco or to a debug
 * shortcut. zmeco's success, cancel and failure events all reach iapPurchaseFinished. It refuses
 * transaction ids already saved locally, notifies the caller or the default callback, raises
 * events and dialogs, and finishes the store transaction. The shared state is the current product,
 * the product parked by a cancel, and the keep-alive counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class IAPManager : MonoBehaviour
{
    /// <summary>
    /// Sentinel put into appStoreID and appStoreName when no listed store package is found;
    /// appStoreExists treats it the same as null.
    /// </summary>
    public const string sNoAppStore = "none";

    /// <summary>
    /// Only Completed and CompletedAsync count as success, through IsPurchaseSuccess. Failed,
    /// Initiated and AwaitingValidation each get their own dialog in ShowPurchaseMessage, while
    /// Completed, CompletedAsync and Canceled show none.
    /// </summary>
    public enum PurchaseStatus
    {
        Completed = 0,
        CompletedAsync = 1,
        Initiated = 2,
        Failed = 3,
        Canceled = 4,
        AwaitingValidation = 5,
    }

    /// <summary>
    /// One catalogue entry, set up in the inspector. The ...Base fields and the private serialized
    /// fields are defaults, which Reset copies into the live properties and which GCMods may then
    /// override from game config. IAPManager writes the store description, display price, currency
    /// and purchasable item when inventory arrives.
    /// </summary>
    [Serializable]
    public class zIAPProduct
    {
        public string m_Identifier;

        // Facebook Specific IAP Info
        public string m_FacebookProductURL;
        public string m_FacebookProductIconURL;

        // in app purchase data
        public string m_Title;
        public string m_Description;
        public int m_QuantityBase;
        public string m_Price;
        public bool m_DisplayInStore = true;
        public bool m_Consumable;
        [SerializeField]
        private string m_SpriteName;
        public string spriteName { get; private set; }
        public string m_DealTextBase;
        public string m_DealText { get; private set; }

        public string m_CurrencyCode;

        public int m_ValueDisplay;

        /// <summary>
        /// Null until an inventory result matches this product's identifier. isValid reports
        /// whether it is set, and purchaseIAP refuses the product without it.
        /// </summary>
        public Wellezo.Payments.IAP.PurchasableItem m_oPurchasableItem;

        private int m_promotionBonusPercentage;

        /// <summary>
        /// Extra gift that comes with the product. m_sSourceID is filled from the product
        /// identifier and the gift type, giving each gift of a product its own id.
        /// </summary>
        [Serializable]
        public class BundledGift
        {
            public zFriendFlixUser.GiftTypes m_GiftType;
            public int m_Quantity;
            public int m_MaxClaims;
            public bool m_InBox = false;
            [HideInInspector]
            public string m_sSourceID = string.Empty;

            public bool HasInfiniteClaims
            {
                // Zero or negative means there is no claim limit. GCMods stores -1 when maxClaims
                // is absent, so gifts supplied by config default to unlimited claims.
                get { return m_MaxClaims < 1; }
            }
        }
        public class BundledGiftClaimInfo
        {
            public int m_nClaimedAmount;
            public string m_sSourceID = string.Empty;
        }

        [SerializeField]
        private List<BundledGift> m_BundledGifts;

        /// <summary>
        /// Builds each id as identifier, underscore, gift type name: identifier "a.b.pack" with
        /// gift type X gives "a.b.pack_X". After Reset, bundledGifts is the serialized list itself,
        /// so these ids are written into the serialized gift objects.
        /// </summary>
        private void SetBundledGiftSourceIdentifiers()
        {
            for (int i = 0; i < bundledGifts.Count; ++i)
            {
                bundledGifts[i].m_sSourceID = m_Identifier + "_" + bundledGifts[i].m_GiftType.ToString();
            }

        }

        public bool isValid
        {
            get { return m_oPurchasableItem != null; }
        }

        public int promotionBonusPercentage
        {
            get { return m_promotionBonusPercentage; }
            set { m_promotionBonusPercentage = value; }
        }

        public string friendlyName
        {
            get { return AIUtils.Last(m_Identifier.Split('.')) + " $" + dollars; }
        }

        public string friendlyNameAN
        {
            get { return AIUtils.Last(m_Identifier.Split('.')) + "_" + priceCents; }
        }

        public string displayPrice { get; set; }

        public int quantityTotal
        {
            get { return quantity + quantityBonus; }
        }
        public int quantityBonus
        {
            // Integer division truncates the bonus. A base of 150 at 15% gives 2250 / 100 = 22.
            // The percentage is the larger of the global coin-store bonus and this product's
            // promotion.
            get { return quantity * quantityBonusPercentage / 100; }
        }
        public int quantity { get; private set; }
        public int quantityBonusPercentage
        {
            get { return Math.Max(zFriendFlixUser.CoinStoreBonusPercentage, promotionBonusPercentage); }
        }

        public string nonFormattedPrice { get; set; }
        public float dollars { get; set; }
        public int priceCents
        {
            // Rounded rather than truncated so float error in dollars doesn't lose a cent: 4.99 *
            // 100 can come out as 498.99997, which rounds to 499.
            get { return Mathf.RoundToInt(dollars * 100.0f); }
        }

        public List<BundledGift> bundledGifts { get; set; }

        /// <summary>
        /// Restores quantity, deal text, sprite and gift list from the serialized defaults. The
        /// gift list is the serialized list object, not a copy.
        /// </summary>
        public void Reset()
        {
            quantity = m_QuantityBase;
            m_DealText = m_DealTextBase;
            bundledGifts = m_BundledGifts;
            spriteName = m_SpriteName;
            SetBundledGiftSourceIdentifiers();
        }

        /// <summary>
        /// Starts from Reset so overrides from an earlier config don't linger, and a null table
        /// leaves only the defaults. Each ExtractValue call is handed the value just reset as its
        /// default.
        /// </summary>
        public void GCMods(System.Collections.Hashtable oOverrides)
        {
            Reset();

            if (oOverrides == null)
            {
                return;
            }

            quantity = oOverrides.ExtractValue<Hashtable, int>("quantity", quantity);
            spriteName = oOverrides.ExtractValue<Hashtable, string>("spriteName", spriteName);
            m_DealText = oOverrides.ExtractValue<Hashtable, string>("dealText", m_DealText);
            m_DisplayInStore = oOverrides.ExtractValue<Hashtable, bool>("displayInStore", m_DisplayInStore);
            m_ValueDisplay = oOverrides.ExtractValue<Hashtable, int>("valueDisplay", m_ValueDisplay);

            // A bundledGifts array replaces the whole gift list with a new one instead of merging
            // into it. Entries that are not tables, name an invalid gift type, or have a quantity
            // of zero or less are dropped.
            ArrayList oBundledGifts = oOverrides.ExtractValue<Hashtable, ArrayList>("bundledGifts", null);
            if (oBundledGifts != null)
            {
                bundledGifts = new List<BundledGift>();
                for (int i = 0; i < oBundledGifts.Count; ++i)
                {
                    Hashtable oGiftData = oBundledGifts[i] as Hashtable;
                    if (oGiftData != null)
                    {
                        string sGiftType = oGiftData.ExtractValue<Hashtable, string>("gift", string.Empty);
                        int nQuantity = oGiftData.ExtractValue<Hashtable, int>("quantity", 0);

                        int nMaxClaims = oGiftData.ExtractValue<Hashtable, int>("maxClaims", -1);

                        zFriendFlixUser.GiftTypes eGiftType = zFriendFlixUser.instance.getGiftType(sGiftType);

                        if (eGiftType != zFriendFlixUser.GiftTypes.invalid && nQuantity > 0)
                        {
                            BundledGift kGift = new BundledGift();
                            kGift.m_GiftType = eGiftType;
                            kGift.m_Quantity = nQuantity;
                            kGift.m_MaxClaims = nMaxClaims;
                            bundledGifts.Add(kGift);
                        }
                    }
                }

                SetBundledGiftSourceIdentifiers();
            }
        }
    }

    public enum eCoinSource
    {
        Spent = 0,
        Grind = 1,
        IAP = 2,
        Gift = 3,
    }

    public delegate void iapCompleteCallback(bool bSuccess, int nTotalPurchaseCents, PurchaseStatus eStatus);
    public delegate void iapPurchaseCompleteDefaultCallback(zIAPProduct product);
    /// <summary>
    /// Caller's callback for the purchase in progress. It is cleared after it fires or on cancel,
    /// so it runs at most once per purchase.
    /// </summary>
    private iapCompleteCallback m_IAPPurchaseCallback = null;
    /// <summary>
    /// Used when a purchase finishes with no caller callback, or when a transaction arrives with no
    /// purchase under way. Start sets it to grant the product.
    /// </summary>
    private iapPurchaseCompleteDefaultCallback m_DefaultPurchaseCompleteCallback = null;
    private ZEventBank m_EventBank;

    /// <summary>
    /// Counts keep-alive starts so the service is stopped only when the count returns to zero;
    /// StopKeepAliveService clamps it at zero.
    /// </summary>
    private int ms_nKeepAliveServiceStartedCount = 0;

    public static bool IsPurchaseSuccess(PurchaseStatus eStatus)
    {
        return eStatus == PurchaseStatus.Completed || eStatus == PurchaseStatus.CompletedAsync;
    }

    public void setDefaultIAPPurchaseCompleteCallback(iapPurchaseCompleteDefaultCallback callback)
    {
        m_DefaultPurchaseCompleteCallback = callback;
    }

    public string appStoreName { get; private set; }

    public string appStoreID { get; private set; }

    public bool appStoreExists
    {
        get { return appStoreID != null && appStoreID != sNoAppStore; }
    }

    /// <summary>
    /// Keeps m_IAPProducts in ascending dollars after defaults, overrides or inventory change.
    /// List.Sort is not stable, so products at equal prices may swap places.
    /// </summary>
    private void UpdateIAPs()
    {
        // Updated IAPs ordering
        m_IAPProducts.Sort((x, y) => x.dollars.CompareTo(y.dollars));
    }

    public bool IsBillingSupported()
    {
        return zmeco.IsBillingSupported();
    }

    public static IAPManager instance { get; private set; }

    /// <summary>
    /// Publishes the singleton and seeds each product's price from its serialized string. TryParse
    /// writes 0 on failure, so an unparsable m_Price leaves dollars at 0 and that product sorts
    /// first.
    /// </summary>
    private void Awake()
    {
        instance = this;

        foreach (var product in m_IAPProducts)
        {
            product.displayPrice = product.m_Price;
            float fDollars = 0.0f;
            Single.TryParse(product.m_Price, out fDollars);

            product.dollars = fDollars;
        }

        IAPGameConfigMods();
    }

    private void Start()
    {
        // Store detection and the debug toggles wait until player prefs have loaded.
        WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);

        // Billing support is judged from the manufacturer string alone. It only changes which text
        // ShowPurchaseMessage shows on failure.
        m_BillingSupported = platformHasIAP();

        // A purchase that completes with none under way (one the store hands back unfinished) is
        // granted as the coin store grants its own.
        setDefaultIAPPurchaseCompleteCallback(oProduct => zFriendFlixUser.DoIAPPurchase(oProduct, oProduct.priceCents, 0.0f));

        // For Amazon devices, display a message
        bool isAmazonDevice = BuildAndroid.MANUFACTURER == "Amazon";
        if (isAmazonDevice)
        {
            ZEventSystem.Raise(new DisplayDialogEvent(Localization.Get("#IAP_BillingNotSupported")));
        }
    }

    /// <summary>
    /// Registers the debug toggles that purchaseIAP and iapPurchaseFinished read, detects the
    /// store, and then announces that appStoreID and appStoreName are set.
    /// </summary>
    private void LocalLoad()
    {
        DebugMenu.AddBool("IAP/BypassIAP", false);
        DebugMenu.AddBool("IAP/Always fail", false);
        DebugMenu.AddBool("IAP/Hang After Purchase", false, null, false);

        CheckIfStoreIsInstalled();

        ZEventSystem.Raise(new IAPHasStoreInfoEvent());        
    }

    /// <summary>
    /// Probes each listed store package in order through PackageManager.getPackageInfo, and the
    /// first one that resolves wins. getPackageInfo throws for a package that isn't installed and
    /// the catch absorbs it, so with none installed both values stay at sNoAppStore.
    /// </summary>
    private void CheckIfStoreIsInstalled()
    {
        appStoreID = sNoAppStore;
        appStoreName = appStoreID;

        string[] storesIDs = { "com.google.market", "com.android.vending" };
        string storesName = "Google";

        AndroidJavaClass clsUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = clsUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");

        for (int idx = 0; idx < storesIDs.Length; idx++)
        {
            try
            {
                AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", storesIDs[idx], 0);
                if (packageInfo != null)
                {
                    appStoreID = storesIDs[idx];
                    appStoreName = storesName;
                    break;
                }
            }
            catch (Exception)
            {
                // Nothing. If none is found we'll have sNoAppStore as name and ID
            }
        }
    }

    private void queryInventoryFailedEvent(string sError)
    {
        handleRetrieveProductData(false);
    }

    /// <summary>
    /// Each zmeco transaction outcome maps to one status and goes through the same handler.
    /// </summary>
    private void purchaseSucceededEvent(Wellezo.Payments.IAP.Transaction oTransaction)
    {
        iapPurchaseFinished(oTransaction, PurchaseStatus.Completed);
    }

    private void purchaseCanceledEvent(Wellezo.Payments.IAP.Transaction oTransaction)
    {
        iapPurchaseFinished(oTransaction, PurchaseStatus.Canceled);
    }

    private void purchaseFailedEvent(Wellezo.Payments.IAP.Transaction oTransaction)
    {
        iapPurchaseFinished(oTransaction, PurchaseStatus.Failed);
    }

    /// <summary>
    /// Every zmeco handler added here is removed in OnDisable. The event bank is rebuilt on each
    /// enable, so game-config updates re-run the overrides.
    /// </summary>
    void OnEnable()
    {
        zmeco.readyEvent += OnMecoReady;

        zmeco.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        zmeco.queryInventoryFailedEvent += OnQueryInventoryFailed;
        zmeco.purchaseSucceededEvent += purchaseSucceededEvent;
        zmeco.purchaseCanceledEvent += purchaseCanceledEvent;
        zmeco.purchaseFailedEvent += purchaseFailedEvent;
        zmeco.purchaseWarningEvent += OnPurchaseWarningEvent;
        zmeco.purchasePendingApprovalEvent += OnPurchasePendingApprovalEvent;

        m_EventBank = new ZEventBank(
            ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent)
        );
    }

    void OnDisable()
    {
        zmeco.readyEvent -= OnMecoReady;

        zmeco.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        zmeco.queryInventoryFailedEvent -= OnQueryInventoryFailed;
        zmeco.purchaseSucceededEvent -= purchaseSucceededEvent;
        zmeco.purchaseCanceledEvent -= purchaseCanceledEvent;
        zmeco.purchaseFailedEvent -= purchaseFailedEvent;
        zmeco.purchaseWarningEvent -= OnPurchaseWarningEvent;
        zmeco.purchasePendingApprovalEvent -= OnPurchasePendingApprovalEvent;

        m_EventBank.RemoveAll();
    }

    public List<zIAPProduct> m_IAPProducts = new List<zIAPProduct>();
    private bool m_bHasProductInformation = false;

    private bool m_BillingSupported = true;

    /// <summary>
    /// When zmeco becomes ready, its current item list is handled exactly like a successful
    /// inventory query.
    /// </summary>
    void OnMecoReady()
    {
        OnQueryInventorySucceeded(zmeco.PurchasableItems);
    }

    void OnPurchaseWarningEvent(Wellezo.Payments.IAP.Transaction oTransaction)
    {
        // Only a completed transaction for the product being bought raises the warning. A
        // transaction with no item gives a null product, which can't equal the non-null current
        // product.
        if (m_CurPurchasingProduct != null && oTransaction.State == Wellezo.Payments.IAP.Transaction.TransactionState.Completed)
        {
            IAPManager.zIAPProduct product = null;
            if (oTransaction.PurchasableItem != null)
            {
                product = getIAPProduct(oTransaction.PurchasableItem.ProductId);
            }

            if (product == m_CurPurchasingProduct)
            {
                ZEventSystem.Raise(new IAPPurchaseCompleteWarningEvent(m_CurPurchasingProduct));
            }
        }
    }

    void OnPurchasePendingApprovalEvent(Wellezo.Payments.IAP.Transaction oTransaction)
    {
    }

    void OnQueryInventorySucceeded(System.Collections.ObjectModel.ReadOnlyCollection<Wellezo.Payments.IAP.PurchasableItem> oItems)
    {
        string debug = "retrieved products:\n";

        // At this point in time we don't know if the data we have match
        // what we *should* have. The server may have withdrawn products
        // or updated them. Those cases are not currently handled.

        // Retrieved products

        int i;
        // Every item is cleared first, so products missing from this result become invalid and
        // purchaseIAP refuses them.
        for (i = 0; i < m_IAPProducts.Count; i++)
        {
            m_IAPProducts[i].m_oPurchasableItem = null;
        }

        int itemCount = oItems.Count;

        bool anyUpdated = false;

        for (int idx = 0; idx < itemCount; ++idx)
        {
            Wellezo.Payments.IAP.PurchasableItem item = oItems[idx];

            // If productIdentifier is not found in the IAP Info file, this does nothing
            IAPManager.zIAPProduct iap_info = getIAPProduct(item.ProductId);
            if (iap_info != null)
            {
                // Store values replace the configured description and display price, and
                // nonFormattedPrice is cleared. dollars is left alone, so sorting still uses the
                // configured price.
                iap_info.m_Description = item.Description;
                iap_info.displayPrice = item.DisplayPrice;
                iap_info.m_CurrencyCode = item.Currency;
                iap_info.m_oPurchasableItem = item;
                iap_info.nonFormattedPrice = null;

                anyUpdated = true;
            }
        }

        if (anyUpdated)
        {
            UpdateIAPs();
        }

        // Set even when no item matched, which lets purchaseIAP proceed from now on; purchaseIAP
        // then rejects products without an item one by one.
        m_bHasProductInformation = true;

        ZEventSystem.Raise(new IAPInfoUpdatedEvent());
        handleRetrieveProductData(true);
    }

    void OnQueryInventoryFailed(string sFailedMsg)
    {
        handleRetrieveProductData(false);
    }

    void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent e)
    {
        IAPGameConfigMods();
    }

    /// <summary>
    /// Resets every product, then applies IAP/ProductOverrides, a JSON array of objects each
    /// matched to a product by its productID key; unknown ids and non-object entries are skipped.
    /// With an invalid config the products are still reset and sorted, but no update event is
    /// raised.
    /// </summary>
    void IAPGameConfigMods()
    {
        for (int i = 0; i < m_IAPProducts.Count; i++)
        {
            m_IAPProducts[i].Reset();
        }

        UpdateIAPs();

        if (GameConfig.isValid)
        {
            string gcProductOverrides;
            if (GameConfig.TryGetValue("IAP", "ProductOverrides", out gcProductOverrides))
            {
                ArrayList productList = ZMiniJSON.Decode(gcProductOverrides, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
                if (productList != null)
                {
                    for (int i = 0; i < productList.Count; ++i)
                    {
                        Hashtable productData = productList[i] as Hashtable;
                        if (productData != null)
                        {
                            string productID = productData.ExtractValue<Hashtable, string>("productID", String.Empty);

                            IAPManager.zIAPProduct iap_info = getIAPProduct(productID);
                            if (iap_info != null)
                            {
                                iap_info.GCMods(productData);
                            }
                        }
                    }
                }
            }

            UpdateIAPs();
            ZEventSystem.Raise(new IAPInfoUpdatedEvent());
        }
    }

    /// <summary>
    /// Logs the outcome of an inventory query to analytics as Success or Failed.
    /// </summary>
    void handleRetrieveProductData(bool bSuccess)
    {
        if (bSuccess)
        {
            zHelpshift.LeaveBreadcrumb("IAP - Retrieve Product Data: Success");
        }

        Analytics.LogEventUP("IAP", "Init", "RetrieveProductData", (bSuccess == false) ? "Failed" : "Success");

        for (int i = 0; i < m_IAPProducts.Count; i++)
        {
        }
    }

    /// <summary>
    /// Reports no IAP only for one manufacturer string. Any other device counts as supported,
    /// including non-Android ones where MANUFACTURER is null.
    /// </summary>
    private bool platformHasIAP()
    {
        bool isAmazonDevice = BuildAndroid.MANUFACTURER == "Amazon";

        // Check if IAP is supported
        return !isAmazonDevice;
    }

    /// <summary>
    /// Raises no event when the product is unknown. Both callers in this class pass receipt data as
    /// sOrderID.
    /// </summary>
    private void SendPurchaseEndEvent(zIAPProduct oProduct, PurchaseStatus eStatus, string sOrderID = "", string sError = "")
    {
        if (oProduct == null)
        {
            return;
        }

        ZEventSystem.Raise(new IAPPurchaseEvent(oProduct, eStatus, sOrderID, sError));
    }

    /// <summary>
    /// Maps the transaction's product id back to a catalogue entry, guards against granting twice,
    /// and routes to the caller path or the no-purchase path. It then hands the transaction back to
    /// zmeco.
    /// </summary>
    private void iapPurchaseFinished(Wellezo.Payments.IAP.Transaction oTransaction, PurchaseStatus eStatus)
    {
        if (DebugMenu.GetBool("IAP/Hang After Purchase"))
        {
            // Debug purpose to no end the transaction.. the game will hang
            return;
        }
        string sError = oTransaction.ErrorMessage;
        string sReceipt = oTransaction.ReceiptData;

        zIAPProduct product = null;

        if (oTransaction.PurchasableItem != null)
        {
            product = getIAPProduct(oTransaction.PurchasableItem.ProductId);
        }

        // No current product means purchaseIAP did not start this transaction, or CancelPurchase
        // has since cleared it.
        bool bFromFacebook = m_CurPurchasingProduct == null;

        // Granted ids are kept as one comma-separated string in local save data; after "A" and
        // then "B" it holds "A, B". A repeated id downgrades the result to Failed so it isn't
        // granted twice. Transactions with an empty id skip this check.
        if (IsPurchaseSuccess(eStatus) && !String.IsNullOrEmpty(oTransaction.TransactionId))
        {
            // Check IAP has been granted before with LocalSaveData
            string productIds = LocalSaveData.getString("IAPTransactionIDs", String.Empty);
            if( productIds.Contains(oTransaction.TransactionId ) )
            {
                eStatus = PurchaseStatus.Failed;
                sError  = "Transaction was already granted";
            }
            else
            {
                if (productIds == String.Empty)
                {
                    productIds = oTransaction.TransactionId;
                }
                else
                {
                    productIds += ", " + oTransaction.TransactionId;
                }

                LocalSaveData.setString("IAPTransactionIDs", productIds);
            }
        }

        // On this path only success does anything. The product is granted through the default
        // callback, and m_bHasPendingPurchase is set for CheckPurchasedProducts; failures and
        // cancels are only finished.
        if (bFromFacebook)
        {
            // coming from facebook direct IAP purchase, which completes externally
            if (IsPurchaseSuccess(eStatus))
            {
                if (product != null && m_DefaultPurchaseCompleteCallback != null)
                {
                    SendPurchaseEndEvent(product, eStatus, sReceipt, sError);
                    m_DefaultPurchaseCompleteCallback(product);

                    m_bHasPendingPurchase = true;
                }
            }
        }
        else
        {
            // The current product is reported, not the product named by the transaction.
            iapPurchaseFinished(m_CurPurchasingProduct, eStatus, 0, sError, sReceipt);
        }

        // A product parked by CancelPurchase blocks new purchases until a transaction for it
        // arrives here.
        if (m_PendingPurchase != null && product != null && product == m_PendingPurchase)
        {
            m_PendingPurchase = null;
        }

        // Transactions without an id are not passed to FinishPurchase.
        if (oTransaction.TransactionId != null)
        {
            zmeco.FinishPurchase(oTransaction);
        }
    }

    /// <summary>
    /// Ends a purchase that purchaseIAP started. The caller's callback takes priority over the
    /// default one and is cleared after firing; the default runs only on success. It then raises
    /// the end event, shows any dialog, and releases one keep-alive start. It flushes prefs after a
    /// successful grant and clears the current product so another purchase can start.
    /// </summary>
    private void iapPurchaseFinished(zIAPProduct oProduct, PurchaseStatus eStatus, int nTotalPurchaseCents, string sError, string sReceipt)
    {
        bool bSuccess = (eStatus == PurchaseStatus.Completed || eStatus == PurchaseStatus.CompletedAsync);

        if (m_IAPPurchaseCallback == null)
        {
            if (bSuccess && m_DefaultPurchaseCompleteCallback != null)
            {
                m_DefaultPurchaseCompleteCallback(oProduct);
            }
        }
        else
        {
            m_IAPPurchaseCallback(bSuccess, nTotalPurchaseCents, eStatus);
            m_IAPPurchaseCallback = null;
        }

        SendPurchaseEndEvent(oProduct, eStatus, sReceipt, sError);
        ShowPurchaseMessage(eStatus);
        StopKeepAliveService();

        if (bSuccess && oProduct != null)
        {
            WelmeRa.PlayerPrefs.immediateFlush();
        }

        m_CurPurchasingProduct = null;
    }

    private void ShowPurchaseMessage(PurchaseStatus eStatus)
    {
        if (eStatus == PurchaseStatus.Failed)
        {
            if (m_BillingSupported)
            {
                ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Purchase_Failed_Title"), Localization.Get("#IAP_PurchaseFailed")));
            }
            else
            {
                ZEventSystem.Raise(new DisplayOkSystemDialog(string.Empty, Localization.Get("#IAP_BillingNotSupported")));
            }
        }
        else if (eStatus == PurchaseStatus.Initiated)
        {
            ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Thank_You"), Localization.Get("#IAP_PurchaseInitiated")));
        }
        else if (eStatus == PurchaseStatus.AwaitingValidation)
        {
            ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Thank_You"), Localization.Get("#IAP_PurchaseAwaitingValidation")));
        }
    }

    void StopKeepAliveService()
    {
        // There may be duplicated calls to OnIAPPurchaseFinished,
        // thus causing to call StartKeepAliveService more times than needed
        ms_nKeepAliveServiceStartedCount--;
        // Stopping only at exactly zero and then clamping keeps surplus stops from carrying into
        // later starts. One start and two stops go 1, 0 (service stopped), -1, back to 0.
        if (ms_nKeepAliveServiceStartedCount == 0)
        {
            RenrobexPlugin.StopKeepAliveService();
        }
        if (ms_nKeepAliveServiceStartedCount < 0)
        {
            ms_nKeepAliveServiceStartedCount = 0;
        }
    }

    private zIAPProduct m_CurPurchasingProduct;

    public bool isPurchasing()
    {
        return m_CurPurchasingProduct != null;
    }

    /// <summary>
    /// Debug path that completes the current purchase without the store. StartCoroutine runs up to
    /// the first yield at once, so the grant happens before purchaseIAP returns.
    /// </summary>
    private IEnumerator PerformBypassIAPPurchase()
    {
        iapPurchaseFinished(m_CurPurchasingProduct, PurchaseStatus.Completed, 0, String.Empty, null);
        yield break;
    }

    /// <summary>
    /// Product whose purchase was cancelled while still under way. CancelPurchase sets it, and it
    /// is cleared when a transaction for that product arrives.
    /// </summary>
    private zIAPProduct m_PendingPurchase;

    /// <summary>
    /// Set when a transaction that no purchase asked for is granted; CheckPurchasedProducts reads
    /// it and clears it.
    /// </summary>
    private bool m_bHasPendingPurchase = false;

    public bool HasPendingPurchase()
    {
        return m_PendingPurchase != null;
    }

    /// <summary>
    /// Only the product being bought can be cancelled, and the store transaction itself is left
    /// running. The product is parked in m_PendingPurchase, so purchaseIAP refuses new purchases
    /// until that transaction returns. The caller's callback is dropped and never hears the
    /// outcome.
    /// </summary>
    public void CancelPurchase(IAPManager.zIAPProduct oProduct)
    {
        if (oProduct != null && oProduct == m_CurPurchasingProduct)
        {
            m_PendingPurchase = m_CurPurchasingProduct;

            m_CurPurchasingProduct = null;
            m_IAPPurchaseCallback = null;
            StopKeepAliveService();
        }
    }

    /// <summary>
    /// Checks run in order: product info received, product known and matched in the store, no
    /// parked purchase, nothing under way. Each failure reports Failed through the callback, if one
    /// is given, and returns without changing state. Only the parked-purchase case also shows a
    /// dialog.
    /// </summary>
    public void purchaseIAP(string sIdentifier, iapCompleteCallback callback)
    {
        zIAPProduct oProduct = getIAPProduct(sIdentifier);

        if (isReadyToPurchase() == false)
        {
            if (callback != null)
            {
                callback(false, 0, PurchaseStatus.Failed); 
            }
            
            return;
        }

        if (oProduct == null || oProduct.m_oPurchasableItem == null)
        {
            if (callback != null)
            {
                callback(false, 0, PurchaseStatus.Failed); 
            }
            
            return;
        }

        if (m_PendingPurchase != null)
        {
            ZEventSystem.Raise(new DisplayOkSystemDialog(Localization.Get("#Purchase_Failed_Title"), Localization.Get("#Failed_IAP_Purchase_PreviousPurchaseAwaitingValidation")));

            if (callback != null)
            {
                callback(false, 0, PurchaseStatus.Failed); 
            }

            return;
        }

        if (m_CurPurchasingProduct != null)
        {
            // Already purchasing another product.
            if (callback != null)
            {
                callback(false, 0, PurchaseStatus.Failed);
            }
            return;
        }

        // From here isPurchasing is true. This one keep-alive start must be matched by
        // StopKeepAliveService, called from iapPurchaseFinished or CancelPurchase.
        m_CurPurchasingProduct = oProduct;
        m_IAPPurchaseCallback = callback;

        ms_nKeepAliveServiceStartedCount++;
        RenrobexPlugin.StartKeepAliveService();

        // Always fail is checked before BypassIAP, so it wins when both are on. Otherwise the
        // result arrives later through the zmeco events.
        if (DebugMenu.GetBool("IAP/Always fail") == true)
        {
            iapPurchaseFinished(m_CurPurchasingProduct, PurchaseStatus.Failed, 0, "Debug always fail", String.Empty);
        }
        else if (DebugMenu.GetBool("IAP/BypassIAP") == true)
        {
            StartCoroutine(PerformBypassIAPPurchase());
        }
        else
        {
            zmeco.StartPurchase(m_CurPurchasingProduct.m_oPurchasableItem);

            // Wait for events
        }
    }

    /// <summary>
    /// Returns true once after one or more unrequested grants and then resets, so several grants
    /// before a call still yield a single true.
    /// </summary>
    public bool CheckPurchasedProducts()
    {
        bool bHasBoughtBeforeStore = m_bHasPendingPurchase;
        m_bHasPendingPurchase = false;

        return bHasBoughtBeforeStore;
    }

    /// <summary>
    /// Linear search on the exact identifier. It returns the first match or null, so a duplicate
    /// identifier hides later entries.
    /// </summary>
    public zIAPProduct getIAPProduct(string sIdentifier)
    {
        foreach (zIAPProduct iap in m_IAPProducts)
        {
            if (iap.m_Identifier == sIdentifier)
            {
                return iap;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, which UpdateIAPs re-sorts in place.
    /// </summary>
    public List<zIAPProduct> GetIAPProducts()
    {
        return m_IAPProducts;
    }

    /// <summary>
    /// Becomes true once any inventory result has been handled and stays true even if a later query
    /// fails.
    /// </summary>
    public bool isReadyToPurchase()
    {
        return m_bHasProductInformation;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private static void debugLog(string sMsg)
    {
    }
}
