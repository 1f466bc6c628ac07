using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The blank head of a friend slot with no one in it; its "click me" objects invite the player to
/// fill the slot.
/// </summary>
public class LocalFriendBlankHead : MonoBehaviour
{
	public List<GameObject> m_ClickMeObjects = new List<GameObject>();

	public void EnableClickMeObjects(bool bEnable)
	{
		foreach (GameObject go in m_ClickMeObjects)
			UIGlobal.setActiveSafe(go, bEnable);
	}
}
