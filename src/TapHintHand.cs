using UnityEngine;

/// <summary>
/// The hand that shows a piece can be tapped; it goes away once the piece is tapped.
/// </summary>
public class TapHintHand : MonoBehaviour
{
	public GameObject m_Hand;

	public void disableTap()
	{
		if (m_Hand != null)
			m_Hand.SetActive(false);
		else
			gameObject.SetActive(false);
	}
}
