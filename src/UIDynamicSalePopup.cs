/*
 * Runs a sale popup. Setup marks the sale as last seen in local save data, logs a "show" event,
 * starts the timer, fills keyed labels from the sale's strings and builds one slot prefab per
 * product in the layout whose slot count equals the product count. While enabled, the popup
 * listens for UI messages and purchase warnings. A "buy_sale_item" click stores the clicked slot
 * in m_PurchasingIAP, which blocks further buys until coinPurchaseCompleted clears it. A receipt
 * validation warning for that product shows a dialog and sets a flag, which the cancel command or
 * the purchase callback clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDynamicSalePopup : MonoBehaviour
{
    [System.Serializable]
    public class Layout
    {
        [System.Serializable]
        public class Slot
        {
            public GameObject m_SlotPrefab;
            public Transform m_Transform;
        }

        public GameObject m_GameObject;
        public List<Slot> m_Slots;
    }
    /// <summary>
    /// FindLayout picks the first layout whose slot count equals the number of products and hides
    /// all the others.
    /// </summary>
    public List<Layout> m_Layouts;

    [System.Serializable]
    public class DynamicLabel
    {
        public string m_Key;
        public UILabel m_Label;
        public UILabelRenderTexture m_LabelRT;
    }
    /// <summary>
    /// Each label gets the sale string stored under its key. An entry whose value is null or empty
    /// keeps its current text.
    /// </summary>
    public List<DynamicLabel> m_DynamicLabels;

    public UIDynamicSaleTimer m_SaleTimer;
    public UIButtonZ m_CancelButton;

    private ZEventBank m_EventBank;
    private DynamicSaleSystem.Sale m_Sale;
    private string m_Location;
    /// <summary>
    /// Slot of the purchase in progress. While it is non-null, further buy clicks are ignored. It
    /// is cleared when the purchase callback returns.
    /// </summary>
    private UIDynamicSaleItemSlot m_PurchasingIAP;

    /// <summary>
    /// True while the receipt validation warning dialog is open, so the dialog opens only once. The
    /// cancel command or the purchase callback closes it and clears the flag.
    /// </summary>
    private bool m_bHasPurchaseCompleteWarning;

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it points only at an enabled popup.
    /// </summary>
    private static UIDynamicSalePopup instance
    {
        get;
        set;
    }

    public void Setup(DynamicSaleSystem.Sale oSale, string sLocation)
    {
        m_Sale = oSale;
        m_Location = sLocation;

        // Saved before the layout lookup, so the sale counts as seen even when no layout matches.
        LocalSaveData.setString("DynamicSaleLastSeenPopupSaleID", m_Sale.SaleID);
        LocalSaveData.save();

        SendAnalytics("show");

        if (m_SaleTimer != null)
        {
            m_SaleTimer.Setup(m_Sale);
        }

        for (int k = 0; k < m_DynamicLabels.Count; k++)
        {
            string sValue = m_Sale.GetString(m_DynamicLabels[k].m_Key);
            if (!string.IsNullOrEmpty(sValue))
            {
                UIGlobal.setLabelTextSafe(m_DynamicLabels[k].m_Label, sValue);
                if (m_DynamicLabels[k].m_LabelRT != null)
                {
                    m_DynamicLabels[k].m_LabelRT.RequestTextChange(sValue);
                }
            }
        }

        // FindLayout also sets which layout objects are active. For example, 3 products with
        // layouts of 2 and 3 slots activates only the 3-slot layout. With no match, every layout
        // is hidden and no slots are built.
        Layout oLayout = FindLayout(m_Sale.Products.Count);
        if (oLayout == null)
        {
            return;
        }

        for (int j = 0; j < m_Sale.Products.Count && j < oLayout.m_Slots.Count; j++)
        {
            Layout.Slot oSlot = oLayout.m_Slots[j];
            // Each slot prefab is added as a child of its slot transform. A prefab without
            // UIDynamicSaleItemSlot is shown but not filled.
            GameObject oItemSlot = NGUITools.AddChild(oSlot.m_Transform.gameObject, oSlot.m_SlotPrefab);
            UIDynamicSaleItemSlot slot = oItemSlot.GetComponent<UIDynamicSaleItemSlot>();
            if (slot != null)
            {
                slot.Setup(m_Sale.Products[j], m_Sale);
            }
        }
    }

    void OnDestroy()
    {
        // Logs "close" when the popup object is destroyed, which pairs with the "show" logged in
        // Setup.
        SendAnalytics("close");
    }

    void OnEnable()
    {
        instance = this;

        // Listeners are created on each enable and removed on disable, so events reach the popup
        // only while it is active.
        m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
            ZEventBank.Listener<IAPPurchaseCompleteWarningEvent>(OnPurchaseCompleteWarning)
        });
    }

    void OnDisable()
    {
        instance = null;
        m_EventBank.RemoveAll();
    }

    private Layout FindLayout(int nQuantity)
    {
        Layout aoLayout = null;
        // The loop stops at the first match, so of two layouts with equal slot counts the earlier
        // one wins.
        for (int k = 0; aoLayout == null && k < m_Layouts.Count; k++)
        {
            if (m_Layouts[k].m_Slots.Count == nQuantity)
            {
                aoLayout = m_Layouts[k];
            }
        }

        for (int j = 0; j < m_Layouts.Count; j++)
        {
            UIGlobal.setActiveSafe(m_Layouts[j].m_GameObject, (aoLayout == m_Layouts[j]));
        }

        return aoLayout;
    }

    void OnUIMessageEvent(UIMessageEvent e)
    {
        switch (e.buttonZ.m_ClickCommand)
        {
            case "buy_sale_item":
                {
                    if (m_PurchasingIAP == null)
                    {
                        // The product comes from the item slot found under the owner of the
                        // clicked button.
                        m_PurchasingIAP = e.buttonZ.m_Owner.GetComponentInChildren<UIDynamicSaleItemSlot>();
                        if (m_PurchasingIAP != null && m_PurchasingIAP.m_IAPProduct != null)
                        {
                            // The busy dialog opens before the store call. Both
                            // coinPurchaseCompleted and OnPurchaseCompleteWarning hide it.
                            ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
                            IAPManager.instance.purchaseIAP(m_PurchasingIAP.m_IAPProduct.m_Identifier, coinPurchaseCompleted);
                        }
                    }
                }
                break;
            case "cancel_iap_validation_warning":
                {
                    // Acts only while the warning is showing. It closes the warning, cancels the
                    // pending purchase and raises a UI message for the cancel button.
                    if (m_bHasPurchaseCompleteWarning)
                    {
                        UIGlobal.instance.CloseReceiptValidationWarningDialog();
                        m_bHasPurchaseCompleteWarning = false;
                        IAPManager.instance.CancelPurchase(m_PurchasingIAP.m_IAPProduct);
                        ZEventSystem.Raise(new UIMessageEvent(m_CancelButton, null));
                    }
                }
                break;
        }
    }

    void coinPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
    {
        // The busy dialog and any open warning are dismissed whatever the purchase result.
        ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));

        if (m_bHasPurchaseCompleteWarning)
        {
            UIGlobal.instance.CloseReceiptValidationWarningDialog();
            m_bHasPurchaseCompleteWarning = false;
        }

        if (bSuccess)
        {
            if (m_PurchasingIAP != null && m_PurchasingIAP.m_IAPProduct != null)
            {
                SOList oExtraParams = new SOList()
                {
                    { "purchase_id", m_PurchasingIAP.m_IAPProduct.friendlyNameAN },
                    { "purchase_price", m_PurchasingIAP.m_IAPProduct.priceCents }
                };
                // The accept event adds the bought product's name and its price in cents to the
                // standard fields.
                SendAnalytics("accept", oExtraParams);
            }

            DynamicSaleSystem.instance.SalePurchased(m_Sale);
            zFriendFlixUser.DoIAPPurchase(m_PurchasingIAP.m_IAPProduct, nTotalPurchaseCents, 0.0f);
            // Raises the same cancel-button message as the validation-cancel path.
            ZEventSystem.Raise(new UIMessageEvent(m_CancelButton, null));
            UIGlobal.instance.ShowQueuedGifts();
        }

        // Cleared after both success and failure, so a new purchase can start.
        m_PurchasingIAP = null;
    }

    void OnPurchaseCompleteWarning(IAPPurchaseCompleteWarningEvent e)
    {
        if (m_bHasPurchaseCompleteWarning)
        {
            return;
        }

        // Warnings for another product, or warnings that arrive when no purchase is pending, are
        // ignored.
        if (m_PurchasingIAP != null && m_PurchasingIAP.m_IAPProduct != null && m_PurchasingIAP.m_IAPProduct == e.Product)
        {
            m_bHasPurchaseCompleteWarning = true;
            ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
            UIGlobal.instance.ShowReceiptValidationWarningdDialog();
        }
    }

    private void SendAnalytics(string sEvent, SOList oExtra = null)
    {
        string sActualPrefab = string.Empty;
        if (gameObject != null && gameObject.name != null)
        {
            // Unity names instances with a "(Clone)" suffix. Removing it gives the prefab name,
            // e.g. "PopupA(Clone)" becomes "PopupA".
            sActualPrefab = gameObject.name.Replace("(Clone)", string.Empty);
        }

        SOList oEventDataList = new SOList()
        {
            { "sale_id", m_Sale.SaleID },
            { "creative", m_Sale.PrefabName },
            { "actual_prefab", sActualPrefab },
            { "location", m_Location },
        };

        for (int k = 0; k < m_Sale.Products.Count; k++)
        {
            // A product that IAPManager cannot find gets no id or price fields. k still advances,
            // so each field index matches the product's position in the sale.
            IAPManager.zIAPProduct oProduct = IAPManager.instance.getIAPProduct(m_Sale.Products[k]);
            if (oProduct != null)
            {
                oEventDataList.Add("product_id_" + k, oProduct.friendlyNameAN);
                oEventDataList.Add("product_price_" + k, oProduct.priceCents);
            }

            oEventDataList.Add("num_products", m_Sale.Products.Count);
        }

        if (oExtra != null)
        {
            // Extra pairs are appended after the standard fields.
            foreach (KeyValuePair<string, object> oPair in oExtra)
            {
                oEventDataList.Add(oPair.Key, oPair.Value);
            }
        }

        // Each event goes to two analytics calls: a structured event and a counter tagged with the
        // sale id and analytics id.
        Analytics.LogEventUP("Engagement", "Offer", "DynamicSale", sEvent, oEventDataList);
        Analytics.TrackCount("dialog", 1, "dynamic_sale", sEvent, m_Sale.SaleID, m_Sale.AnalyticsID, null, null);
    }
}
