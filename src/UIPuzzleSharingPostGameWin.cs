/*
 * Formats the win message with the shared puzzle's level and the friend's first name each time the
 * object is enabled.
 */
using UnityEngine;

public class UIPuzzleSharingPostGameWin : MonoBehaviour
{
    private string m_messageText;
	public UILabel m_message;

	void OnEnable()
	{
		// This keeps the key rather than the formatted text for later enables.
		if(m_messageText == null) {
			m_messageText = m_message.text;
		}
		m_message.text = string.Format(Localization.Get(m_messageText), PuzzleSharingManager.get.currentLevel, PuzzleSharingManager.get.currentFriend.getString(zUser.data.FirstName));
	}

	void OnDisable() {
		
	}
}
