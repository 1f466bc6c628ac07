/*
 * Builds the chef shop UI on start, picking one of two prefabs by the "ShowChefShopUI_V2" config
 * flag, and destroys it with this object. While enabled it listens for UI button messages and
 * turns a "cancel" click into a game state request.
 */
using UnityEngine;

public class ChefShopLauncher : MonoBehaviour
{
	public GameObject m_ShopPrefab;
	public GameObject m_ShopPrefabNew;
	private GameObject m_shopObject;
	private StageSet m_stageSet;



	void Start( )
	{
		if (GameConfig.getValue("ShowChefShopUI_V2", false))
		{
			m_shopObject = UIPrefabber.Build(m_ShopPrefabNew, null);
		}
		else
		{
			m_shopObject = UIPrefabber.Build(m_ShopPrefab, null);
		}
		// Read only by the cancel handler, which uses its next state, so a StageSet must sit on
		// this same GameObject.
		m_stageSet = gameObject.GetComponent<StageSet>();		
	}
	
	void OnDestroy()
	{
		if (m_shopObject != null)
		{
			Object.Destroy(m_shopObject);
		}
	}
	
	// Update is called once per frame
	void Update( )
	{
	}

	void OnEnable()
	{
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
	}

	private void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
			case "cancel":

				ZEventSystem.Raise(new GameRequestStateEvent(m_stageSet.m_NextState, Game.eStates.map));

				break;
		}
	}
}
