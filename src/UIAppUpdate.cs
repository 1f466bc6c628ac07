/*
 * Switches the update prompt between its incentivized and plain versions, and sets the matching
 * localized text.
 */
using UnityEngine;

public class UIAppUpdate : MonoBehaviour {

	public GameObject m_IncentivizedObject;
	public GameObject m_NonIncentivizedObject;
	public UILabel m_UpdateText;

	void Start() {
		int amount = GameConfig.getValue<int>("AppUpdateRewardAmount",0);
		// A reward amount above zero picks the incentivized version. A missing key defaults to 0,
		// which gives the plain one.
		bool incentivized = amount > 0;

		UIGlobal.setActiveSafe(m_IncentivizedObject,incentivized);
		UIGlobal.setActiveSafe(m_NonIncentivizedObject,!incentivized);

		if(incentivized) {
			UIGlobal.setLabelTextSafe(m_UpdateText,Localization.Get("#Incentivized_Update_Desc"));
		}else {
			UIGlobal.setLabelTextSafe(m_UpdateText,Localization.Get("#Update"));
		}

	}
}
