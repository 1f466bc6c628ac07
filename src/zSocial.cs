using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Sends what the share screens ask for (ShareMessageEvent; "choose" first lets the player pick
/// the way in a chooser, "cancel" closes it): a screenshot when wanted, then the message by e-mail
/// (the device's composer, the shot attached) or as a Facebook feed post; the event's callback
/// hears how it went. Also shows the "requests sent" banner.
/// </summary>
public class zSocial : MonoBehaviour
{
	public delegate void OnMsgDone(ShareMessageEvent.MsgType eType, bool bSuccess);

	public static zSocial instance { get; private set; }

	/// <summary>
	/// The game's page that feed posts link to.
	/// </summary>
	public string m_ShareLink;

	/// <summary>
	/// The chooser a "choose" share opens: its buttons "share email" and "share facebook" send the
	/// share that way, "NoThanks" drops it.
	/// </summary>
	public GameObject m_ChooserPrefab;

	private ZEventBank m_EventBank;
	private ShareMessageEvent m_Choosing;
	private GameObject m_Chooser;

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<ShareMessageEvent>(OnShareMessageEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnShareMessageEvent(ShareMessageEvent e)
	{
		CloseChooser();
		if (e.m_eType == ShareMessageEvent.MsgType.choose)
		{
			m_Choosing = e;
			m_Chooser = UIGlobal.instance.showModalDialog(m_ChooserPrefab);
			return;
		}
		StartCoroutine(crShare(e));
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (m_Choosing == null || e.buttonZ == null)
			return;
		ShareMessageEvent oShare = m_Choosing;
		switch (e.buttonZ.m_ClickCommand)
		{
			case "share email":
				oShare.m_eType = ShareMessageEvent.MsgType.email;
				break;
			case "share facebook":
				oShare.m_eType = ShareMessageEvent.MsgType.facebook;
				break;
			case "NoThanks":
				CloseChooser();
				return;
			default:
				return;
		}
		CloseChooser();
		StartCoroutine(crShare(oShare));
	}

	void CloseChooser()
	{
		m_Choosing = null;
		if (m_Chooser != null)
			UIGlobal.instance.removeModalDialog(m_Chooser);
		m_Chooser = null;
	}

	IEnumerator crShare(ShareMessageEvent e)
	{
		byte[] aAttachment = e.m_Attachment;
		if (e.m_TakeScreenshot && PhotoUtils.Get != null)
		{
			bool bDone = false;
			PhotoUtils.Get.takeScreenshot(() => bDone = true, data => aAttachment = data, e.m_CustomScreenShotInfo);
			while (!bDone)
				yield return null;
			if (e.m_ScreenshotFinishedCallback != null)
				e.m_ScreenshotFinishedCallback();
		}

		bool bSuccess = false;
		switch (e.m_eType)
		{
			case ShareMessageEvent.MsgType.email:
			{
				string sFile = null;
				if (aAttachment != null)
				{
					sFile = Path.Combine(Application.persistentDataPath, string.IsNullOrEmpty(e.m_Filename) ? "share.png" : e.m_Filename);
					if (ZFileUtils.SaveFile(sFile, aAttachment) != null)
						sFile = null;
				}
				string sTo = e.m_To != null ? string.Join(",", e.m_To) : string.Empty;
				Prime31.EtceteraAndroid.showEmailComposer(sTo, e.m_Subject ?? string.Empty, e.m_Msg ?? string.Empty, false, sFile ?? string.Empty);
				bSuccess = true;
				break;
			}
			case ShareMessageEvent.MsgType.facebook:
			{
				if (!ZFacebook.IsLoggedIn)
					break;
				// FeedShare may answer nothing, so the share is not waited for: only an answer given at once counts.
				SocialShareText oText = e.m_ShareText ?? new SocialShareText();
				ZFacebook.FeedShare(string.Empty, m_ShareLink ?? string.Empty, Localization.Get(oText.shareName ?? string.Empty), Localization.Get(oText.shareCaption ?? string.Empty),
					Localization.Get(oText.shareDescription ?? e.m_Msg ?? string.Empty), string.Empty, string.Empty, r => bSuccess = r != null && r.IsSuccessful);
				break;
			}
		}

		Analytics.TrackCount("share", 1, e.m_AnalyticsShareLocation, e.m_eType.ToString(), bSuccess ? "sent" : "not_sent", e.m_ShareName);
		if (bSuccess && e.m_ShowConfirmation)
			ZEventSystem.Raise(new DisplayBannerNotification());
		if (e.m_Callback != null)
			e.m_Callback(e.m_eType, bSuccess);
	}

	/// <summary>
	/// Shows the banner for sent requests after fDelay seconds, when any went out.
	/// </summary>
	public void displayFacebookReqeuestSentBanner(int nInvited, float fDelay)
	{
		if (nInvited > 0)
			StartCoroutine(crBanner(fDelay));
	}

	IEnumerator crBanner(float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		ZEventSystem.Raise(new DisplayBannerNotification());
	}
}
