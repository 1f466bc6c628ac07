using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map's side of live events: makes the first fetched event that is available the
/// GameEventManager's availableEvent (activating it), shows its launch icon, surfaces its launch
/// popup once, and starts it on "event_start" (the event's map is the gameEvent state).
/// "event_launch" opens the launch popup, "event_close" closes it.
/// </summary>
public class UIGameEventLauncher : MonoBehaviour
{
	GameEvent m_Event;
	GameObject m_Icon;
	GameObject m_Popup;
	ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( OnUIMessageEvent )
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
		ClosePopup();
	}

	void Update()
	{
		GameEventManager manager = GameEventManager.get;
		if ( manager == null )
		{
			return;
		}

		GameEvent available = manager.availableEvent;
		if ( available == null || !available.IsAvailable() )
		{
			available = FindAvailable( manager.events );
			if ( available != manager.availableEvent )
			{
				manager.availableEvent = available;
				if ( available != null )
				{
					available.ActivateEvent();
				}
			}
		}

		if ( available != m_Event )
		{
			m_Event = available;
			ClosePopup();
			if ( m_Icon != null )
			{
				ZDestroy.Destroy( m_Icon );
				m_Icon = null;
			}
			if ( m_Event != null )
			{
				m_Icon = Prefabber.Build( Prefabber.LoadGameObject( m_Event.m_Data.m_LaunchIcon ), transform, true );
			}
		}

		// Surfaced once per event, when nothing else is showing.
		if ( m_Event != null && m_Popup == null && m_Event.ShouldSurfaceLaunchPopup() && UIGlobal.instance.topPopup() == null && !UIGlobal.instance.isModalDialogActive() )
		{
			if ( ShowPopup() )
			{
				m_Event.LaunchPopupSurfaced();
			}
		}
	}

	static GameEvent FindAvailable( List<GameEvent> events )
	{
		foreach ( GameEvent gameEvent in events )
		{
			if ( gameEvent.IsAvailable() )
			{
				return gameEvent;
			}
		}
		return null;
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		if ( e.buttonZ == null || m_Event == null )
		{
			return;
		}
		switch ( e.buttonZ.m_ClickCommand )
		{
			case "event_launch":
				if ( m_Popup == null )
				{
					ShowPopup();
				}
				break;
			case "event_close":
				ClosePopup();
				break;
			case "event_start":
				ClosePopup();
				// One progression object at a time: the one an earlier start built goes first.
				m_Event.EndEvent();
				m_Event.StartEvent();
				ZEventSystem.Raise( new GameRequestStateEvent( Game.eStates.gameEvent, Game.eStates.map ) );
				break;
		}
	}

	bool ShowPopup()
	{
		GameObject prefab = Prefabber.LoadGameObject( m_Event.m_Data.m_LaunchPopup );
		if ( prefab == null )
		{
			return false;
		}
		m_Popup = UIGlobal.instance.showModalDialog( prefab );
		UIGlobal.instance.pushPopup( m_Popup );
		return true;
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
