using UnityEngine;

/// <summary>
/// The quit (or retry) confirmation over the pause menu; its buttons send "quit confirm" and
/// "quit cancel".
/// </summary>
public class UIQuitConfirmScreen : MonoBehaviour
{
	public GameObject m_BackgroundDim;
	/// <summary>
	/// Shown when the player asks to quit, and when they ask to retry.
	/// </summary>
	public GameObject m_QuitGroup;
	public GameObject m_RetryGroup;

	public bool isRetry { get; private set; }

	public void SetupQuitConfirm(bool bIsRetry)
	{
		isRetry = bIsRetry;
		UIGlobal.setActiveSafe(m_QuitGroup, !bIsRetry);
		UIGlobal.setActiveSafe(m_RetryGroup, bIsRetry);
	}
}
