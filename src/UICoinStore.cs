using UnityEngine;
using System;
using System.Collections.Generic;



/// <summary>
/// Coin bank popup: waits for the store to be ready, builds the entries, shows the special offer,
/// and logs the final purchase result when destroyed.
/// </summary>
public class UICoinStore : MonoBehaviour 
{
	#region Variables
	
	public GameObject	m_IAPEntryPrefab;
	public GameObject	m_ReadyGroup;
	public GameObject	m_NotReadyGroup;
	public UIButtonZ	m_CancelButton;
	public UIGrid		m_Grid;
	public UILabel		m_AdsLabel; // Deal of entire IAPS
	public GameObject	m_ChefShop;
	public UIScrollView m_ScrollView;

	private ZEventBank m_EventBank;
	private IAPManager.zIAPProduct m_PurchasingIAPProduct = null;

	//Special Offer Variables

	public UILabel m_SpecialOfferTitleLabel;
	public List<UILabel> m_SpecialOfferLabels;

	public UIPurchaseContentsList m_SpecialOffer;


	//Basic toggles for displaying GameObjects on or off, depending on US only or International Only offers are available.
	public List<GameObject> m_SpecialOfferUSOnly;
	public List<GameObject> m_SpecialOfferInternationalOnly;

	//Basic toggles for displaying GameObjects depending on the specific type of Special Offer that is currently in LiveOps.
	[Serializable]
	public class OfferTypeAndObject
	{
		public SpecialOfferRes.OfferType m_Type;
		public List<GameObject> m_Object;
	}
	public List<OfferTypeAndObject> m_OfferTypeSpecificGroups;
	

	public GameObject m_HeartInfo;

	//Main data variable for the current special offer, which gets pulled from SpecialOfferRes
	private IAPManager.zIAPProduct m_SpecialOfferProduct;

	private bool m_bReady = false;
	private bool m_bTimedOut = false;
	private DateTime m_TimeoutTimer;
	
	// Analytics Data

	private bool m_bPurchaseSuccess = false; // if we opened the Coin Bank, but did not make a purchase
	private bool m_bPurchaseFailed = false;  // Purchase is initiated but something went wrong
	private bool m_bPurchaseCanceled = false; // Purchased is initiated, but user canceld it.

	private bool m_bHasPurchaseCompleteWarning = false;

	#endregion
	
	#region Events and Messages

	void Awake() 
	{
		Analytics.LogEventUP("Engagement", "Bank", "Open", string.Empty);
	}

	void OnDestroy()
	{
		string openResult = "NotAttempted";
		
		// Success is checked first, so a later cancel after a success still reports Success.
		if(m_bPurchaseSuccess)
		{
			openResult = "Success";
		}
		else if(m_bPurchaseFailed)
		{ 
			openResult = "Failed";
		}
		else if(m_bPurchaseCanceled)
		{ 
			openResult = "Canceled";
		}

		Analytics.LogEventUP("Engagement", "Bank", "Close", openResult);
	}

	void OnEnable()
	{
		Analytics.TrackPopup( this.gameObject, "coin_store");

		m_EventBank = new ZEventBank( 
		                                  ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
		                                  ZEventBank.Listener<IAPPurchaseCompleteWarningEvent>(OnPurchaseCompleteWarning));

		int nCoinStoreBonusPercentage = zFriendFlixUser.CoinStoreBonusPercentage;
		
		// deal is exist
		if(nCoinStoreBonusPercentage > 0)
		{
			string bonusPercentage 	= Localization.Get("#Bank_24hr_Deal");
			UIGlobal.setLabelTextSafe(m_AdsLabel, bonusPercentage);
		}
		// no deal, but previous purchases
		else if(zFriendFlixUser.GetPurchasedIAPProducts().Count > 0)
		{
			UIGlobal.setActiveSafe(m_AdsLabel, false);
		}
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnPurchaseCompleteWarning(IAPPurchaseCompleteWarningEvent purchaseCompleteEvent)
	{
		// Only one receipt warning is shown at a time, and only for the product this store is
		// buying.
		if(m_bHasPurchaseCompleteWarning) return;
		
		if (m_PurchasingIAPProduct != null && m_PurchasingIAPProduct == purchaseCompleteEvent.Product)
		{
			m_bHasPurchaseCompleteWarning = true;
			ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
			
			UIGlobal.instance.ShowReceiptValidationWarningdDialog();
		}
	}
	
	void OnUIMessageEvent(UIMessageEvent e)
	{
		IAPManager.zIAPProduct purchasingIAPProduct = null;

		switch(e.buttonZ.m_ClickCommand)
		{
		case "buyspecialoffer":
		case "buycoins":
		{
				//Check to see if this Purchase is for the current Special Offer
				if (e.buttonZ.m_ClickCommand == "buyspecialoffer")
					purchasingIAPProduct = m_SpecialOfferProduct;

				//Get the product info from visible prefab -- THIS ADDS OVERHEAD EVEN WHEN THE PRODUCT IS A SPECIAL OFFER!
				if (m_PurchasingIAPProduct == null)
				{
					UICoinIAP IAPComponent = e.buttonZ.m_Owner.GetComponentInChildren<UICoinIAP>();
					if(IAPComponent != null && IAPComponent.m_Product != null)
						purchasingIAPProduct = IAPComponent.m_Product;
				}

				// This is stored before the purchase call, since coinPurchaseCompleted reads it
				// and may be called back at once.
				m_PurchasingIAPProduct = purchasingIAPProduct;
			if(purchasingIAPProduct!=null)
			{
					ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));

				IAPManager.instance.purchaseIAP(purchasingIAPProduct.m_Identifier,
					coinPurchaseCompleted);
			}
		}
		break;
		case "cancel_iap_validation_warning":
		{
			if (m_bHasPurchaseCompleteWarning)
			{
				UIGlobal.instance.CloseReceiptValidationWarningDialog();
				m_bHasPurchaseCompleteWarning = false;
				IAPManager.instance.CancelPurchase(m_PurchasingIAPProduct);
			
				ZEventSystem.Raise(new RequestRemoveCoinStoreEvent());
			}
		}
		break;
		}
	}
	
	void coinPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents, IAPManager.PurchaseStatus eStatus)
	{
		switch( eStatus)
		{
			case IAPManager.PurchaseStatus.Completed:
			case IAPManager.PurchaseStatus.CompletedAsync:
			// Initiated and AwaitingValidation count as success for analytics even though the
			// purchase is not final.
			case IAPManager.PurchaseStatus.Initiated:
			case IAPManager.PurchaseStatus.AwaitingValidation:
				{
					m_bPurchaseSuccess = true;
				}
			break;

			case IAPManager.PurchaseStatus.Canceled:
				{
					m_bPurchaseCanceled = true;
				}
			break;

			case IAPManager.PurchaseStatus.Failed:
				{
					m_bPurchaseFailed = true;
				}
			break;
		}

		// The busy dialog and any receipt warning are closed for every status, not just success.
		ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));

		if (m_bHasPurchaseCompleteWarning) 
		{
			UIGlobal.instance.CloseReceiptValidationWarningDialog();
			m_bHasPurchaseCompleteWarning = false;
		}

		if (bSuccess)
		{
			zFriendFlixUser.DoIAPPurchase(m_PurchasingIAPProduct, nTotalPurchaseCents, 0.0f);
			// A product hidden from the store is the special offer, so its cached offer is cleared
			// after purchase.
			if(m_PurchasingIAPProduct.m_DisplayInStore == false)
			{
				SpecialOfferRes.ClearCachedOffer();
			}
			
			SpecialOfferRes.Tracking(m_PurchasingIAPProduct);

			ZEventSystem.Raise(new LivesUpdatedEvent());

			ZEventSystem.Raise(new RequestRemoveCoinStoreEvent());

			StartCoroutine(UIGlobal.instance.ShowQueuedGifts());
		}	

		// It is cleared even on failure so the next tap looks up the product again.
		m_PurchasingIAPProduct = null;
	}

	void Start()
	{
		m_bReady = IAPManager.instance.isReadyToPurchase();
		// The timeout counts from Start, not from when the popup was opened.
		m_TimeoutTimer = DateTime.Now;
		m_bTimedOut = false;

		UIGlobal.setActiveSafe(m_ReadyGroup, m_bReady);
		UIGlobal.setActiveSafe(m_NotReadyGroup, !m_bReady);
		UIGlobal.setActiveSafe(m_HeartInfo, true);
		UIGlobal.setActiveSafe(m_SpecialOffer, false);

		if(m_bReady)
		{
			SetupProducts();
		}
	}

	void Update()
	{
		// After a timeout, readiness is no longer polled, so the store never fills in late.
		if(m_bTimedOut)
		{
			return;
		}

		if(!m_bReady && IAPManager.instance.isReadyToPurchase())
		{
			m_bReady = true;

			UIGlobal.setActiveSafe(m_ReadyGroup, m_bReady);
			UIGlobal.setActiveSafe(m_NotReadyGroup, !m_bReady);

			SetupProducts();
		}

		if(!m_bReady)
		{
			//We don't want to hang the user on our coin store if the server has issues.
			//Timeout after a given time by sending out a connection required notification event.
			TimeSpan timeSpendWaitingForReady = DateTime.Now - m_TimeoutTimer;
			// Waits 15 seconds by default before asking for a connection and exiting.
			if(timeSpendWaitingForReady.TotalSeconds > GameConfig.getValue<int>("CoinStoreTimeoutSeconds",15))
			{
				m_bTimedOut = true;
				ZEventSystem.Raise(new ShowConnectionRequiredEvent(Exit));
			}
		}
	}

	/// <summary>
	/// Leaves by faking a press of the cancel button.
	/// </summary>
	void Exit()
	{
		// exit out of coin store regardless of purchase success
		ZEventSystem.Raise(new UIMessageEvent(m_CancelButton, null));
	}

	void SetupProducts()
	{
		// Old entries are removed so that setting up again never duplicates rows.
		UIGlobal.DestroyChildren(m_Grid.gameObject);

		float fWorstDisplayInBank = 0f;
		bool bWorstDisplayInBankSet = false;

		//Store all of the created offers in this list to modify some properties of them later
		List<UICoinIAP> AllCreatedProductOffers = new List<UICoinIAP>();
		
		for(int i = 0; i < IAPManager.instance.m_IAPProducts.Count; i++)
		{
			IAPManager.zIAPProduct product = IAPManager.instance.m_IAPProducts[i];

			if(product.isValid == false || product.m_DisplayInStore == false)
				continue;

			GameObject newIAPEntry = NGUITools.AddChild(m_Grid.gameObject, m_IAPEntryPrefab);
			// Zero-padded names such as "007" keep the grid sorted in product list order.
			newIAPEntry.name = i.ToString("000");
			
			UICoinIAP coinIAP = newIAPEntry.GetComponentInChildren<UICoinIAP>();
			if(coinIAP != null)
			{
				coinIAP.setup(product);
				AllCreatedProductOffers.Add(coinIAP);
			}

			//Check display worst value only a Non-Special Offer and a deal
			float fDisplayedValue = (float)product.quantity/(float)product.priceCents;

			if(bWorstDisplayInBankSet == false || fDisplayedValue < fWorstDisplayInBank)
			{
				//Save the value display in a temp variable for parsing later when all of them deals are figured out
				fWorstDisplayInBank = fDisplayedValue;
				bWorstDisplayInBankSet = true;
			}
		}

		//Unload the currently cached gold sprites
		SimpleRes<GoldSpriteRes>.ClearCache(true);

		//Check for Special Offer
		bool specialOfferProductExists = false;
		m_SpecialOfferProduct = SpecialOfferRes.GetSpecialOffer();
		if (m_SpecialOfferProduct != null)
		{
			specialOfferProductExists = true;
			//display Special Offer information


			//Check for Special Offer Title Assignment
			if(String.IsNullOrEmpty(SpecialOfferRes.m_SpecialOfferTitle) == false)
			{
				UIGlobal.setLabelTextSafe(m_SpecialOfferTitleLabel, SpecialOfferRes.m_SpecialOfferTitle);
			}

			bool isUSDBasedProduct = (String.IsNullOrEmpty(m_SpecialOfferProduct.m_CurrencyCode) || m_SpecialOfferProduct.m_CurrencyCode == "USD");

			//Display/Hide USD Elements depending if the product is USD based or not
			foreach( GameObject specialOfferUSOnlyObject in m_SpecialOfferUSOnly )
			{
				UIGlobal.setActiveSafe(specialOfferUSOnlyObject,isUSDBasedProduct);
			}

			//Display/Hide International Currency Elements depending if the product is USD based or not
			foreach( GameObject specialOfferInternationalOnlyObject in m_SpecialOfferInternationalOnly )
			{
				UIGlobal.setActiveSafe(specialOfferInternationalOnlyObject,!isUSDBasedProduct);
			}

			//Turn off all SpecialOfferTypeSpecificGroups
			foreach( OfferTypeAndObject offerTypeAndObject in m_OfferTypeSpecificGroups)
			{
				foreach( GameObject specialOfferTypeObject in offerTypeAndObject.m_Object)
				{
					UIGlobal.setActiveSafe(specialOfferTypeObject, false);
				}
			}
			
			//Turn on SpecialOfferTypeSpecificGroups matching the current offer
			foreach( OfferTypeAndObject offerTypeAndObject in m_OfferTypeSpecificGroups)
			{
				if (offerTypeAndObject.m_Type != SpecialOfferRes.m_CurrentOfferType) continue;

				foreach( GameObject specialOfferTypeObject in offerTypeAndObject.m_Object)
				{
					UIGlobal.setActiveSafe(specialOfferTypeObject, true);
				}
			}

			foreach( UILabel priceLabel in m_SpecialOfferLabels)
			{
				UIGlobal.setLabelTextSafe(priceLabel, m_SpecialOfferProduct.displayPrice);
			}

			m_SpecialOffer.Setup(m_SpecialOfferProduct);
		}

		m_HeartInfo.SetActive(!specialOfferProductExists);
		m_SpecialOffer.gameObject.SetActive(specialOfferProductExists);

		//Express the Value Displays here
		foreach(UICoinIAP productOffer in AllCreatedProductOffers)
		{
			// Badges need the worst ratio over the whole bank, so they are applied only after all
			// entries exist.
			productOffer.ApplyValueDisplays(fWorstDisplayInBank);
		}
	
		//Handle pre-scrolling to a valid product
		if (m_ScrollView != null)
			SetupFirstVisibleProduct();
	}

	// Find the last IAP in bank which has been purchased
	// and scroll the bank towards it
	private void SetupFirstVisibleProduct ()
	{
		if (m_ScrollView == null || m_Grid == null) return;

		HashSet<string> iapPurchased = zFriendFlixUser.GetPurchasedIAPProducts();
		UICoinIAP[] iaps = m_Grid.GetComponentsInChildren<UICoinIAP>();

		if (iaps != null)
		{
			float clipHeight = m_ScrollView.panel.baseClipRegion.w; // Note: Adjust this value for resolution!
			// Furthest scroll that still fills the clip area; it is 0 when every row already fits.
			float limitOffset = m_Grid.cellHeight * (iaps.Length) - clipHeight;
			if (limitOffset < 0) limitOffset = 0;

			int firstAvailableIAP = -1;
			for (int i = 0; i < iaps.Length; ++i)
			{
				if (iapPurchased.Contains(iaps[i].m_Product.m_Identifier))
				{
					firstAvailableIAP = i;
				}
			}

			if (firstAvailableIAP != -1)
			{
				if (firstAvailableIAP > 1) firstAvailableIAP = 1; // Limit so that the top IAP is still visible!

				if (m_Grid.gameObject != null && m_Grid.gameObject.transform != null)
				{
					// Scrolls to the middle of the target row, e.g. index 1 with 100 high cells
					// gives 150, capped at the limit.
					float yOffset = m_Grid.cellHeight * (firstAvailableIAP) + m_Grid.cellHeight / 2.0f;
					if (yOffset > limitOffset) yOffset = limitOffset;

					Vector3 pos = m_Grid.gameObject.transform.localPosition;
					pos.y += yOffset;
					SpringPanel.Begin(m_ScrollView.panel.cachedGameObject, pos, 200.0f);
				}
			}
		}
	}
	#endregion
}//end UICoinStore
