using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The share buttons over a share scene (a photo op or a cutscene moment): "share" takes a
/// screenshot through the scene's camera and hands it on in a ShareMessageEvent with the share
/// text, then moves a cutscene's stage set on. LoginHelper logs the player in to Facebook first where a share or request needs it.
/// </summary>
public class UIShare : MonoBehaviour
{
	public enum ShareType
	{
		Unknown,
		Cutscene,
		PhotoOp
	}

	/// <summary>
	/// Starts the Facebook login (through zdkinit) and waits, with the busy dialog up, until the
	/// player is logged in or the login gives up; Dispose takes the busy dialog down.
	/// </summary>
	public class LoginHelper : IDisposable
	{
		public const float TIMEOUT_SECONDS = 30.0f;

		private bool m_bBusy;

		public IEnumerator Login()
		{
			if (zCurrentUser.instance.isLoggedIn())
				yield break;
			m_bBusy = true;
			ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
			if (zdkinit.instance != null)
				zdkinit.instance.StartFBLogin();
			float fEnd = Time.realtimeSinceStartup + TIMEOUT_SECONDS;
			while (!zCurrentUser.instance.isLoggedIn() && Time.realtimeSinceStartup < fEnd)
				yield return null;
			HideBusy();
		}

		public void Dispose()
		{
			HideBusy();
		}

		private void HideBusy()
		{
			if (m_bBusy)
			{
				m_bBusy = false;
				ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
			}
		}
	}

	public ShareType m_ShareType = ShareType.Unknown;
	public string m_ShareName = string.Empty;
	public StageSet m_StageSet;
	public SocialShareText m_ShareText = new SocialShareText();

	private ShareScreenshotHelper m_Helper;
	private ZEventBank m_EventBank;

	/// <summary>
	/// Keeps Time.timeScale at fScale for nFrames frames, against anything that sets it back.
	/// </summary>
	public static IEnumerator crForceTimeScale(float fScale, int nFrames)
	{
		for (int i = 0; i < nFrames; ++i)
		{
			Time.timeScale = fScale;
			yield return null;
		}
		Time.timeScale = fScale;
	}

	public void SetupWithHelper(ShareScreenshotHelper helper)
	{
		m_Helper = helper;
	}

	/// <summary>
	/// Takes the given texts whose keys exist (see SocialShareText.Override).
	/// </summary>
	public void overrideShareText(SocialShareText shareText)
	{
		if (m_ShareText == null)
			m_ShareText = new SocialShareText();
		m_ShareText.Override(shareText);
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ == null || e.buttonZ.m_ClickCommand != "share" || !IsMine(e.buttonZ.transform))
			return;
		Share();
	}

	private void Share()
	{
		PhotoUtils.CustomScreenShotInfo info = null;
		if (m_Helper != null)
		{
			info = new PhotoUtils.CustomScreenShotInfo();
			info.m_Camera = m_Helper.m_Camera;
			// The share buttons stay out of the picture.
			info.m_DisableForScreenshot.Add(gameObject);
		}
		string sSubject = m_ShareText != null ? Localization.Get(m_ShareText.shareName) : string.Empty;
		string sMessage = m_ShareText != null ? Localization.Get(m_ShareText.shareDescription) : string.Empty;
		ZEventSystem.Raise(new ShareMessageEvent("Share_" + m_ShareType, ShareMessageEvent.MsgType.choose, null,
			sSubject, sMessage, m_ShareText, null, true, m_ShareName + ".png", null, info, null, true, m_ShareType, m_ShareName));
		// A cutscene goes on once its moment is shared.
		if (m_StageSet != null)
			m_StageSet.Next();
	}

	private bool IsMine(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			if (t == transform)
				return true;
		}
		return false;
	}
}
