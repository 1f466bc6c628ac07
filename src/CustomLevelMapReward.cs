/*
 * Switches a map reward's scene objects between an open and a closed look. Each look is a State
 * made of an effect prefab plus objects to activate and deactivate.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomLevelMapReward : MonoBehaviour
{
    public string rewardID;
    public string treasurePrefab;

    [System.Serializable]
	public class State
    {
        public GameObject m_fx;

		public List<GameObject> m_enable;
		public List<GameObject> m_disable;
    }
	public State m_openState;
	public State m_closedState;

	public void SetOpen(bool bLocked)
	{
		EnableState(m_openState, bLocked);
	}
	
	public void SetClosed(bool bUnlock)
	{
		EnableState(m_closedState, bUnlock);
	}

	/// <summary>
	/// Does nothing when bEnable is false, and applying one state does not undo the objects of the
	/// other.
	/// </summary>
	void EnableState(State s, bool bEnable)
	{
		if(bEnable)
		{
			if(s.m_fx)
			{
				Prefabber.Build(s.m_fx, transform);
			}

			foreach(GameObject go in s.m_enable)
			{
				go.SetActive(true);
			}
			foreach(GameObject go in s.m_disable)
			{
				go.SetActive(false);
			}	
		}
	}

}
