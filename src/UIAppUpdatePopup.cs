/*
 * When the static force flag is set, the close button is hidden so the popup can't be dismissed.
 */
using UnityEngine;

public class UIAppUpdatePopup : MonoBehaviour {

	public static bool m_ForceUpdate = false;

	public GameObject m_CloseButton;

	void Start() {
		if(m_ForceUpdate) {
			UIGlobal.setActiveSafe(m_CloseButton, false);
		}
	}
}
