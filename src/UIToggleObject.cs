using UnityEngine;

/// <summary>
/// Marks, on a screen, the object (m_Root) that the screen switches on and off.
/// </summary>
public class UIToggleObject : MonoBehaviour
{
	public GameObject m_Root;
}
