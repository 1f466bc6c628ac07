/*
 * Carries the settings for one gift popup and drives its lifetime: crShow opens the UIGiftPresent
 * dialog, hands it this object, and waits until Finished is called, then restores the hidden UI
 * and removes the dialog. The dialog reports back through Collected or Closed, which fire
 * m_Callback with true or false, and Collected also grants the gift unless m_HandleGivingGift is
 * off.
 */
using UnityEngine;
using System.Collections;

public class GiftParameters {

	public delegate void CollectedCallback( GiftParameters parameters, bool collected );

	public string	m_Source = "unspecified"; // the source for analytics

	public bool		m_IsLocked;
	public int		m_LevelData;
	public bool		m_CloseButton;
	public bool		m_RequireClickToOpen;
	public bool		m_SubtitleLayout;
	public string	m_SubtitleText;
	public CollectedCallback	m_Callback;
	public bool		m_ShowStarProgress;
	public int		m_StarsRequired;

	public string	m_Title;
	public string	m_DisplayPrefab;

	public string	m_Description;
	public string	m_PreCollectMessage;

	public zFriendFlixUser.GiftTypes	m_Type;
	public int							m_Quantity;

	public bool		m_HandleGivingGift = true;

	private UIGiftPresent m_Instance;
	private bool m_Finished = false;

	public GiftParameters( zFriendFlixUser.GiftTypes type, int quantity, string title )
	{
		m_Quantity = quantity;
		m_Type = type;
		m_Title = title;

		// The display info is fetched before the resource cache is cleared, and its prefab and
		// message are read afterward.
		GiftDisplayRes.GiftInfo gift = GiftDisplayRes.GetGiftInfo( type );
		SimpleRes<GiftDisplayRes>.ClearCache( true );

		m_DisplayPrefab = gift.m_ListDisplayPrefab;
		m_Description = gift.m_Message.GetString( quantity );
	}

	public GiftParameters( zCrazyKitchenCredits.Credit credit, string title )
		: this( credit.giftType, credit.quantity, title )
	{
		m_Credit = credit;
	}

	public zCrazyKitchenCredits.Credit m_Credit { get; private set; }
	
	public IEnumerator crShow()
	{
		m_Instance = UIGlobal.instance.showModalDialog( Resources.Load<GameObject>( UIGlobal.instance.m_UI.m_GiftCollectPrefab ) ).GetComponent<UIGiftPresent>();
		m_Instance.Setup( this );
		UIGlobal.instance.pushPopup( m_Instance.gameObject, false );

		ZEventSystem.Raise( new RequestHideForPopupCreate() );

		// Polls once per frame; only Finished sets m_Finished, so until it is called the coroutine
		// never ends and the popup stays up.
		while ( !m_Finished ) {
			yield return null;
		}
		ZEventSystem.Raise( new RequestShowForPopupDestroy() );

		UIGlobal.instance.popPopup();
		UIGlobal.instance.removeModalDialog( m_Instance.gameObject );
	}

	public void Collected()
	{
		// Granting is started on UIGlobal's coroutine runner, and the callback fires either way
		// with collected set to true.
		if ( m_HandleGivingGift ) {
			UIGlobal.instance.StartCoroutine( crAcceptGift() );
		}

		if ( m_Callback != null ) {
			m_Callback( this, true );
		}
	}

	IEnumerator crAcceptGift()
	{
		zFriendFlixUser.acceptGift( m_Type, m_Quantity, true, m_Source );
		yield break;
	}

	public void Closed()
	{
		if ( m_Callback != null ) {
			m_Callback( this, false );
		}
	}

	public void Finished()
	{
		m_Finished = true;
	}
}
