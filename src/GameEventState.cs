/*
 * Builds the active event's home screen under this object and dismisses the screen wipe, or
 * returns to the main map when no event is active.
 */
using UnityEngine;

public class GameEventState : MonoBehaviour
{
	void Start()
	{
		GameEvent gameEvent = GameEventManager.get.activeEvent;
		if ( gameEvent == null )
		{
			ZEventSystem.Raise( new GameRequestStateEvent( Game.eStates.map, Game.eStates.map ) );
			return;
		}

        GameObject homePrefab = Prefabber.LoadGameObject(gameEvent.m_Data.m_HomeScreen);
        Prefabber.Build(homePrefab, transform, true, false);

        ZEventSystem.Raise(new DismissScreenWipe());
	}
}
