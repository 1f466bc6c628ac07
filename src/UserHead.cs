using UnityEngine;

/// <summary>
/// The face of a user's head (the base head prefab): the user's photo mapped onto the face when
/// it is ready, otherwise the guest head the user picked.
/// </summary>
public class UserHead : MonoBehaviour
{
	public HeadBase		m_HeadBase;				// the head this face belongs to
	public Head			m_PhotoHead;			// face that shows the user's photo
	public Transform	m_GuestHeadAnchor;		// where a guest head is built; this object when empty

	private GameObject	m_GuestHead;
	private bool		m_bBaseStored;
	private eGender		m_BaseType;
	private Color		m_BaseSkinColor;
	private Color		m_BaseSkinOutlineColor;

	public zUser user { get; private set; }

	void Awake()
	{
		if (m_HeadBase == null)
		{
			m_HeadBase = GetComponent<HeadBase>();
		}
	}

	/// <summary>
	/// Shows pUser's face: the photo when its texture is ready for use, else the guest head named
	/// by the user's "GuestHeadName" (the first guest head when that names none). The head takes
	/// the guest head's gender and skin colours, or its own again for a photo.
	/// </summary>
	public void setup(zUser pUser)
	{
		if (m_HeadBase == null)
		{
			m_HeadBase = GetComponent<HeadBase>();
		}
		if (!m_bBaseStored)
		{
			m_BaseType = m_HeadBase.m_Type;
			m_BaseSkinColor = m_HeadBase.m_SkinColor;
			m_BaseSkinOutlineColor = m_HeadBase.m_SkinOutlineColor;
			m_bBaseStored = true;
		}

		user = pUser;
		m_HeadBase.m_User = pUser;

		if (m_GuestHead != null)
		{
			ZDestroy.Destroy(m_GuestHead);
			m_GuestHead = null;
		}

		m_HeadBase.m_Type = m_BaseType;
		m_HeadBase.m_SkinColor = m_BaseSkinColor;
		m_HeadBase.m_SkinOutlineColor = m_BaseSkinOutlineColor;

		bool bPhoto = zFriendFlixUser.isHeadTextureReadyForUse(pUser);
		if (m_PhotoHead != null)
		{
			m_PhotoHead.gameObject.SetActive(bPhoto);
			if (bPhoto)
			{
				m_PhotoHead.setup(pUser);
			}
		}
		if (bPhoto)
		{
			return;
		}

		string sGuestHead = pUser != null ? pUser.getString("GuestHeadName", string.Empty, UserDataStore.LocalAndServer) : string.Empty;
		string sResource = ChefGuestHeads.Get.GetGuestHeadResource(sGuestHead);
		if (sResource == null && ChefGuestHeads.Get.m_GuestHeads.Count > 0)
		{
			sResource = ChefGuestHeads.Get.m_GuestHeads[0].m_ResourceName;
		}

		GameObject pf = Prefabber.LoadGameObject(sResource);
		if (pf == null)
		{
			return;
		}

		m_GuestHead = Prefabber.Build(pf, m_GuestHeadAnchor != null ? m_GuestHeadAnchor : transform, true);
		NGUITools.SetLayer(m_GuestHead, gameObject.layer);

		HeadBase pGuest = m_GuestHead.GetComponent<HeadBase>();
		if (pGuest != null)
		{
			m_HeadBase.m_Type = pGuest.m_Type;
			m_HeadBase.m_SkinColor = pGuest.m_SkinColor;
			m_HeadBase.m_SkinOutlineColor = pGuest.m_SkinOutlineColor;
		}
	}
}
