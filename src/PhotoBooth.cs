using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The booth where a player gives a user (themselves or a friend) a face: a camera photo, a photo
/// from the album, their Facebook picture or a premade guest head. Its buttons send click commands
/// "photobooth_photo", "photobooth_album", "photobooth_facebook", "photobooth_premade" (the
/// button's name is the guest head), "photobooth_accept", "photobooth_delete" and "backbutton";
/// the outcome is told with PhotoboothDoneEvent, a premade head with PhotoboothChoseDefaultHeadEvent
/// (its listener goes on from there).
/// </summary>
public class PhotoBooth : MonoBehaviour
{
	public enum PhotoChoice
	{
		none,
		photo,
		album,
		facebook,
		premade,
		error
	}

	public enum UserType
	{
		none,
		newuser,
		newfriend,
		editfriend
	}

	public enum State
	{
		Start,
		Choosing,
		Editing
	}

	public GameObject m_FriendPhotoOpportunityButton;
	public GameObject m_StartGroup;
	public GameObject m_EditGroup;
	public GameObject m_DeleteButton;
	public bool mAllowDeletes;

	public State PhotoBoothState { get; private set; }

	private zUser m_User;
	private UserType m_eUserType = UserType.none;
	private PhotoChoice m_eChoice = PhotoChoice.none;
	private Stack<Action> m_BackButtonFunctions = new Stack<Action>();
	private ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Start()
	{
		SetStateToStart();
	}

	public void setupUser(zUser oUser, UserType eUserType)
	{
		m_User = oUser;
		m_eUserType = eUserType;
		m_eChoice = PhotoChoice.none;
		SetStateToStart();
	}

	public PhotoChoice GetPhotoChoice()
	{
		return m_eChoice;
	}

	public void SetStateToStart()
	{
		SetState(State.Start);
		m_BackButtonFunctions.Clear();
	}

	public void ClearBackButtonFunctions()
	{
		m_BackButtonFunctions.Clear();
	}

	void SetState(State eState)
	{
		PhotoBoothState = eState;
		UIGlobal.setActiveSafe(m_StartGroup, eState == State.Start);
		UIGlobal.setActiveSafe(m_EditGroup, eState == State.Editing);
		UIGlobal.setActiveSafe(m_DeleteButton, mAllowDeletes && m_eUserType == UserType.editfriend);
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		// The back key's "backbutton" (UIGlobal's) counts as the booth's own back.
		if (e.buttonZ == null || !e.buttonZ.transform.IsChildOf(transform) && e.buttonZ.m_ClickCommand != "backbutton" || m_User == null)
			return;
		switch (e.buttonZ.m_ClickCommand)
		{
			case "photobooth_photo":
				Choose(PhotoChoice.photo, true);
				break;
			case "photobooth_album":
				Choose(PhotoChoice.album, false);
				break;
			case "photobooth_facebook":
			{
				Texture2D oIcon = m_User.getTexture2D(zUser.data.FacebookIcon.ToString());
				if (oIcon == null)
					break;
				UsePhoto(oIcon, PhotoChoice.facebook);
				break;
			}
			case "photobooth_premade":
				m_User.setTexture2D("HeadTexture", null);
				m_User.setString("GuestHeadName", e.buttonZ.gameObject.name);
				m_User.setBool("HeadTexutreIsCameraPhoto", false);
				m_eChoice = PhotoChoice.premade;
				ZEventSystem.Raise(new PhotoboothChoseDefaultHeadEvent(m_User, false));
				break;
			case "photobooth_accept":
				m_User.saveIcon("HeadTexture", false);
				Done(PhotoboothDoneEvent.Result.Accepted);
				break;
			case "photobooth_delete":
				if (mAllowDeletes)
					Done(PhotoboothDoneEvent.Result.DeleteRequested);
				break;
			case "backbutton":
				if (m_BackButtonFunctions.Count > 0)
					StartCoroutine(crPopBackButtonFunction());
				// A friend's booth at its start leaves the back to the friends list around it.
				else if (m_eUserType == UserType.newuser)
					Done(PhotoboothDoneEvent.Result.ReturnToTitle);
				break;
		}
	}

	/// <summary>
	/// A back is taken a frame after its message: the friends list around the booth hears the same message, in no
	/// fixed order, and leaves unless it still finds the booth past its start.
	/// </summary>
	IEnumerator crPopBackButtonFunction()
	{
		yield return null;
		if (m_BackButtonFunctions.Count > 0)
			m_BackButtonFunctions.Pop()();
	}

	/// <summary>
	/// Asks the device for a camera photo or an album picture.
	/// </summary>
	void Choose(PhotoChoice eChoice, bool bCamera)
	{
		if (PhotoUtils.Get == null)
		{
			m_eChoice = PhotoChoice.error;
			return;
		}
		SetState(State.Choosing);
		m_BackButtonFunctions.Push(SetStateToStart);
		PhotoUtils.PhotoChooserResult callback = (oPhoto, bCanceled, sError) =>
		{
			if (oPhoto != null && !bCanceled && sError == null)
				UsePhoto(oPhoto, eChoice);
			else
			{
				m_eChoice = bCanceled ? m_eChoice : PhotoChoice.error;
				SetStateToStart();
			}
		};
		if (bCamera)
			PhotoUtils.Get.takePicture(callback);
		else
			PhotoUtils.Get.startSelector(callback, false);
	}

	void UsePhoto(Texture2D oPhoto, PhotoChoice eChoice)
	{
		m_eChoice = eChoice;
		m_User.setTexture2D("HeadTexture", oPhoto);
		m_User.setBool("HeadTexutreIsCameraPhoto", eChoice == PhotoChoice.photo);
		m_User.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
		SetState(State.Editing);
		m_BackButtonFunctions.Push(SetStateToStart);
	}

	void Done(PhotoboothDoneEvent.Result eResult)
	{
		ZEventSystem.Raise(new PhotoboothDoneEvent(eResult));
	}
}
