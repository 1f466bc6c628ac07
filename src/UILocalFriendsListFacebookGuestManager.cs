using UnityEngine;

/// <summary>
/// The photo booth's choice of a face from Facebook or a guest head: which buttons show for the
/// character being edited, and the guest head menu.
/// </summary>
public class UILocalFriendsListFacebookGuestManager : MonoBehaviour
{
	public GuestSelection m_GuestSelection;
	public GameObject m_FacebookButton;
	public GameObject m_GuestButton;

	/// <summary>
	/// The chef is the player's own character: no Facebook friend's face for it.
	/// </summary>
	public void ConfigureButtons(CharacterType type)
	{
		UIGlobal.setActiveSafe(m_FacebookButton, type != CharacterType.Chef);
		UIGlobal.setActiveSafe(m_GuestButton, true);
	}
}
