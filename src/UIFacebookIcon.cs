using UnityEngine;

/// <summary>
/// A friend's picture: a texture of the user (their Facebook picture, or another icon type such
/// as "HeadTexture") or a given one on m_Picture, or the game head instead (SetShowCKHead).
/// </summary>
public class UIFacebookIcon : MonoBehaviour
{
	public Renderer m_Picture;
	/// <summary>
	/// Shown when there is no picture to show.
	/// </summary>
	public GameObject m_DefaultPicture;
	/// <summary>
	/// The in-game head, shown instead of the picture.
	/// </summary>
	public GameObject m_CKHead;
	/// <summary>
	/// The stacked border that tells several friends stand on one map node.
	/// </summary>
	public GameObject m_BorderStack;
	/// <summary>
	/// The icon's scale on map nodes.
	/// </summary>
	public Vector3 m_MapScale = Vector3.one;

	public zUser user { get; private set; }
	public string iconType { get; private set; }

	public void Setup(zUser oUser, string sForceIconType)
	{
		user = oUser;
		iconType = string.IsNullOrEmpty(sForceIconType) ? zUser.data.FacebookIcon.ToString() : sForceIconType;
		Show(oUser != null ? oUser.getTexture2D(iconType) : null);
	}

	public void Setup(Texture2D texture, bool bMirror, float fRotation, string sForceIconType)
	{
		iconType = sForceIconType;
		Show(texture);
		if (m_Picture != null)
		{
			Transform t = m_Picture.transform;
			Vector3 vScale = t.localScale;
			vScale.x = bMirror ? -Mathf.Abs(vScale.x) : Mathf.Abs(vScale.x);
			t.localScale = vScale;
			t.localRotation = Quaternion.Euler(0.0f, 0.0f, fRotation);
		}
	}

	public void SetShowCKHead()
	{
		UIGlobal.setActiveSafe(m_CKHead, true);
		UIGlobal.setActiveSafe(m_Picture, false);
		UIGlobal.setActiveSafe(m_DefaultPicture, false);
	}

	public void adjustForMap()
	{
		transform.localScale = m_MapScale;
	}

	public void showBoarderStack(bool bShow)
	{
		UIGlobal.setActiveSafe(m_BorderStack, bShow);
	}

	private void Show(Texture2D texture)
	{
		UIGlobal.setActiveSafe(m_CKHead, false);
		UIGlobal.setActiveSafe(m_Picture, texture != null);
		UIGlobal.setActiveSafe(m_DefaultPicture, texture == null);
		if (texture != null && m_Picture != null)
			m_Picture.material.mainTexture = texture;
	}
}
