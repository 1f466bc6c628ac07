/*
 * Builds the friends stats screen prefab when this object starts and destroys it along with this
 * object. The cancel and backbutton commands both raise a GameRequestStateEvent carrying the
 * StageSet's next state and the map state.
 */
using UnityEngine;

public class FriendsStatsScreenLauncher : MonoBehaviour
{
	public GameObject m_ScreenPrefab;

	private GameObject m_shopObject = null;
	private StageSet m_stageSet;

	void Start () 
	{
		// The reference is kept so OnDestroy can remove the screen.
		m_shopObject = UIPrefabber.Build(m_ScreenPrefab, (string)null);
		m_stageSet = gameObject.GetComponent<StageSet>();
	}

	void OnDestroy()
	{
		if (m_shopObject != null)
		{
			GameObject.Destroy(m_shopObject);
		}
	}
	
	void Update () 
	{
	}
	
	void OnEnable ()
	{
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
	}
	
	void OnDisable ()
	{
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
	}
	
	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)		
		{
			case "cancel":
			    //mainmenu or postgame
			    ZEventSystem.Raise(new GameRequestStateEvent( m_stageSet.m_NextState, Game.eStates.map ));
				break;
			case "backbutton":
				ZEventSystem.Raise(new GameRequestStateEvent( m_stageSet.m_NextState, Game.eStates.map ));
				break;
		}
	}
	
}
