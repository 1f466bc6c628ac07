using UnityEngine;

/// <summary>
/// The map's daily scratcher: m_Button shows while ScratcherRewards has a daily card to collect; its
/// "daily_scratcher" click opens the scratcher popup on today's reward class, which closes when it
/// raises UIScratcherPopupExitEvent.
/// </summary>
public class UIScratcherLauncher : MonoBehaviour
{
	public GameObject m_Button;
	public GameObject m_PopupPrefab;

	GameObject m_Popup;
	ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( OnUIMessageEvent ),
			ZEventBank.Listener<UIScratcherPopupExitEvent>( OnScratcherPopupExitEvent )
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
		ClosePopup();
	}

	void Update()
	{
		ScratcherRewards rewards = ScratcherRewards.instance;
		UIGlobal.setActiveSafe( m_Button, m_Popup == null && rewards != null && rewards.IsDailyScratcherAvailable() );
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		if ( e.buttonZ == null || e.buttonZ.m_ClickCommand != "daily_scratcher" || m_Popup != null )
		{
			return;
		}
		ScratcherRewards rewards = ScratcherRewards.instance;
		if ( rewards == null || !rewards.IsDailyScratcherAvailable() )
		{
			return;
		}

		// A broken streak starts again at day 0 before today's class is picked.
		rewards.DailyRewardsCheckReset();
		// Built as authored, not through UIPrefabber (which puts all on the UI layer), so the cards'
		// colliders keep the scratcher's collision layer.
		m_Popup = Prefabber.Build( m_PopupPrefab, UIGlobal.instance.m_PrimaryUIPanel.transform, true );
		UIGlobal.instance.setModalDialog( m_Popup );
		UIGlobal.instance.pushPopup( m_Popup, false );
		m_Popup.GetComponent<UIScratcherPopup>().Setup( rewards.GetDailyRewardClass(), true );
		ZEventSystem.Raise( new DailyRewardEvents() );
	}

	void OnScratcherPopupExitEvent( UIScratcherPopupExitEvent e )
	{
		if ( m_Popup != null )
		{
			ClosePopup();
			ZEventSystem.Raise( new DailyRewardEvents() );
		}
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
