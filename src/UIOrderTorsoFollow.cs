using UnityEngine;

/// <summary>
/// Keeps an object (an order bubble or caption) at its place relative to a character's body part
/// as the body animates.
/// </summary>
public class UIOrderTorsoFollow : MonoBehaviour
{
	private Transform m_Follow;
	private Vector3 m_vOffset;

	public void Setup(Transform tFollow)
	{
		m_Follow = tFollow;
		if (m_Follow != null)
			m_vOffset = transform.position - m_Follow.position;
	}

	void LateUpdate()
	{
		if (m_Follow != null)
			transform.position = m_Follow.position + m_vOffset;
	}
}
