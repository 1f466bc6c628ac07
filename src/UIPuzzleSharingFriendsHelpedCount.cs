/*
 * Fills the label with the manager's friends-helped count each time the object is enabled.
 */
using UnityEngine;

public class UIPuzzleSharingFriendsHelpedCount : MonoBehaviour
{
	public UILabel m_friendsHelpedCount;

	void OnEnable()
	{
		if (m_friendsHelpedCount != null)
		{
			m_friendsHelpedCount.text = PuzzleSharingManager.get.GetFriendsHelpedCount().ToString();
		}
	}
}
