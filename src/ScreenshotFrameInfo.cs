using UnityEngine;

/// <summary>
/// Marks the area of a scene a share screenshot takes (between the two corners) and the frame
/// drawn around it, which is hidden while the shot is taken.
/// </summary>
public class ScreenshotFrameInfo : MonoBehaviour
{
	public GameObject m_TopLeftCorner;
	public GameObject m_BottomRightCorner;
	public GameObject m_Frame;
}
