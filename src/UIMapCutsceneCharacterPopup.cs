using UnityEngine;

/// <summary>
/// The popup of a map character not met yet: who it is and the level where the player meets it
/// (before or after that level). Its buttons send "cancel".
/// </summary>
public class UIMapCutsceneCharacterPopup : MonoBehaviour
{
	public UILabel m_Name;
	public UILabel m_Message;
	/// <summary>
	/// Keys of the message, given the level number: met before it, and met after it.
	/// </summary>
	public string m_BeforeMessage = "#MapCharacter_Before_Level";
	public string m_AfterMessage = "#MapCharacter_After_Level";

	public void Setup(int nLevel, bool bBefore, CharacterType type)
	{
		UIGlobal.setLabelTextSafe(m_Name, Localization.Get(CharacterRes.GetNametagStringFromType(type)));
		UIGlobal.setLabelTextSafe(m_Message, UIGlobal.Localize(bBefore ? m_BeforeMessage : m_AfterMessage, (nLevel + 1).ToString()));
	}
}
