/*
 * Builds the photo booth prefab and keeps a reference to the instance, with at most one live at a
 * time. Start builds it automatically when m_AutoCreateBooth is set. CreateBooth destroys any
 * existing booth before building a new one and can hand a user to its PhotoBooth child.
 * GetPhotoChoice returns error when no booth exists.
 */
using UnityEngine;

public class PhotoBoothLauncher : MonoBehaviour 
{
	public bool m_AutoCreateBooth = true;

	public GameObject m_PhotoboothPrefab = null;
	GameObject m_boothObject = null;
	void Start() 
	{
		if(m_AutoCreateBooth)
		{
			CreateBooth();
		}
	}

	public bool IsBoothCreated()
	{
		return m_boothObject != null;
	}

	public void CreateBooth(zUser user = null)
	{
		DestroyBooth();

		m_boothObject = UIPrefabber.Build(m_PhotoboothPrefab);
		if(user != null)
		{
			PhotoBooth booth = m_boothObject.GetComponentInChildren<PhotoBooth>();
			booth.setupUser(user, PhotoBooth.UserType.newuser);
		}
	}

	public PhotoBooth.PhotoChoice GetPhotoChoice()
	{
		if(m_boothObject != null)
			return m_boothObject.GetComponentInChildren<PhotoBooth>().GetPhotoChoice();

		return PhotoBooth.PhotoChoice.error;
	}

	public void DestroyBooth()
	{
		if(m_boothObject != null)
		{
			ZDestroy.Destroy(m_boothObject);
			m_boothObject = null;
		}
	}
}
