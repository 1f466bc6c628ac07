using UnityEngine;

/// <summary>
/// The parts of a share scene: the camera that films it, the canvas showing the screenshot, the
/// flash, the logo and the header label.
/// </summary>
public class ShareScreenshotHelper : MonoBehaviour
{
	public Camera m_Camera;
	public GameObject m_Canvas;
	public GameObject m_flash;
	public GameObject m_Logo;
	public UILabel m_Header;
}
