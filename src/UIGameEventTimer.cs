/*
 * When enabled, counts the timer down to the available event's end date.
 */
using UnityEngine;

public class UIGameEventTimer : MonoBehaviour
{
	public UITimer m_uiTimer;

	void OnEnable()
	{
		GameEvent gameEvent = GameEventManager.get.availableEvent;
		if ( gameEvent != null )
		{
			m_uiTimer.SetCountDownTo( gameEvent.m_Data.m_EndDate );
		}
	}
}
