using UnityEngine;

/// <summary>
/// The map's side of dynamic sales: builds the sales again from the files held now (BuildSales),
/// shows the button of DynamicSaleSystem's current available sale (its ButtonPrefabName, else
/// m_ButtonPrefab, with its UIDynamicSaleTimer set up), surfaces the sale's popup once per sale
/// (the popup records the last seen sale) and opens it on "dynamic_sale" (its PrefabName from the
/// sale's asset bundle, else m_PopupPrefab); "dynamic_sale_close" closes it.
/// </summary>
public class UIDynamicSaleLauncher : MonoBehaviour
{
	public GameObject m_ButtonPrefab;
	public GameObject m_PopupPrefab;

	DynamicSaleSystem.Sale m_Sale;
	GameObject m_Button;
	GameObject m_Popup;
	ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( OnUIMessageEvent )
		);
		if ( DynamicSaleSystem.instance != null )
		{
			DynamicSaleSystem.instance.BuildSales();
		}
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
		ClosePopup();
	}

	void Update()
	{
		DynamicSaleSystem.Sale sale = DynamicSaleSystem.instance != null ? DynamicSaleSystem.instance.GetCurrentAvailableSale() : null;
		if ( sale != m_Sale )
		{
			m_Sale = sale;
			ClosePopup();
			if ( m_Button != null )
			{
				ZDestroy.Destroy( m_Button );
				m_Button = null;
			}
			if ( m_Sale != null )
			{
				GameObject prefab = string.IsNullOrEmpty( m_Sale.ButtonPrefabName ) ? m_ButtonPrefab : Prefabber.LoadGameObject( m_Sale.ButtonPrefabName );
				m_Button = Prefabber.Build( prefab, transform, true );
				UIDynamicSaleTimer timer = m_Button != null ? m_Button.GetComponentInChildren<UIDynamicSaleTimer>() : null;
				if ( timer != null )
				{
					timer.Setup( m_Sale );
				}
			}
		}

		if ( m_Sale != null && m_Popup == null && LocalSaveData.getString( "DynamicSaleLastSeenPopupSaleID" ) != m_Sale.SaleID
			&& UIGlobal.instance.topPopup() == null && !UIGlobal.instance.isModalDialogActive() )
		{
			ShowPopup();
		}
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		if ( e.buttonZ == null || m_Sale == null )
		{
			return;
		}
		switch ( e.buttonZ.m_ClickCommand )
		{
			case "dynamic_sale":
				if ( m_Popup == null )
				{
					ShowPopup();
				}
				break;
			case "dynamic_sale_close":
				ClosePopup();
				break;
		}
	}

	void ShowPopup()
	{
		GameObject prefab = string.IsNullOrEmpty( m_Sale.PrefabName ) ? m_PopupPrefab : Prefabber.LoadGameObject( "@" + m_Sale.PrefabName );
		if ( prefab == null )
		{
			return;
		}
		m_Popup = UIGlobal.instance.showModalDialog( prefab );
		UIGlobal.instance.pushPopup( m_Popup );
		m_Popup.GetComponent<UIDynamicSalePopup>().Setup( m_Sale, "map" );
	}

	void ClosePopup()
	{
		if ( m_Popup == null || UIGlobal.instance == null )
		{
			return;
		}
		UIGlobal.instance.closeModalPopup( m_Popup );
		m_Popup = null;
	}
}
