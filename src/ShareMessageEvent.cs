/// <summary>
/// Bundles every option for one share request into a ZGameEvent: the constructor copies each
/// argument into a public field of the same meaning, and OverrideShareStrings can swap the text
/// object afterwards. SocialShareText holds three strings; Copy overwrites all three, while
/// Override replaces only those whose new value passes Localization.Exists.
/// </summary>
public class ShareMessageEvent : ZGameEvent 
{
	public enum MsgType
	{
		email,
		sms,
		facebook,
		choose,
		cancel
	};
		
	/// <summary>
	/// Only the share location and message type are required; every other option defaults to null,
	/// false or empty, except showConfirmation, which defaults to true.
	/// </summary>
	public ShareMessageEvent ( string sShareLocation, MsgType eType, string[] sTo = null,
		string sSubject = null, string sMsg = null, SocialShareText shareText = null, zSocial.OnMsgDone callback = null, 
		bool bTakeScreenshot = false, string sFilename = "", byte[] attachment = null, 
		PhotoUtils.CustomScreenShotInfo pCustomScreenshotInfo = null, 
		PhotoUtils.TakeScreenshotFinishedCallback pScreenshotFinishedCallback = null, bool showConfirmation = true, 
		UIShare.ShareType shareType = UIShare.ShareType.Unknown , string shareName = "Unkown")
	{ 
		m_eType = eType;
		m_To = sTo;
		m_Subject = sSubject;
		m_Msg = sMsg;
		m_Callback = callback;
		m_TakeScreenshot = bTakeScreenshot;
		m_AnalyticsShareLocation = sShareLocation;
		m_Filename = sFilename;
		m_Attachment = attachment;
		m_CustomScreenShotInfo = pCustomScreenshotInfo;
		m_ScreenshotFinishedCallback = pScreenshotFinishedCallback;
		m_ShowConfirmation = showConfirmation;
		m_ShareType = shareType;
		m_ShareName = shareName;
		m_ShareText = shareText;
	}

	public void OverrideShareStrings (SocialShareText shareText)
	{
		// Swaps the whole reference, unlike SocialShareText.Override, which edits an existing
		// object field by field.
		m_ShareText = shareText;
	}
	
	
	public MsgType m_eType;
	public string[] m_To;
	public string m_Subject;
	public string m_Msg;
	public bool m_TakeScreenshot;
	public zSocial.OnMsgDone m_Callback;
	public string m_AnalyticsShareLocation;
	public string m_Filename;
	public byte[] m_Attachment;
	public PhotoUtils.CustomScreenShotInfo m_CustomScreenShotInfo;
	public PhotoUtils.TakeScreenshotFinishedCallback m_ScreenshotFinishedCallback;
	public SocialShareText m_ShareText;
	public bool m_ShowConfirmation;
	public UIShare.ShareType m_ShareType;
	public string m_ShareName;
}

[System.Serializable]
public class SocialShareText{
	
	public string shareName;
	public string shareDescription;
	public string shareCaption;
	
	public void Copy (SocialShareText newStrings)
	{
		// Copies unconditionally, so null values in newStrings overwrite current ones, and a null
		// newStrings throws.
		shareName = newStrings.shareName;
		shareDescription = newStrings.shareDescription;
		shareCaption = newStrings.shareCaption;
	}
	
	public void Override(SocialShareText newText)
	{
		if(newText == null)
			return;
		
		// Each field is checked on its own, so a partial override keeps the old text for any field
		// whose key is not found.
		if (Localization.Exists(newText.shareName))
		{
			shareName = newText.shareName;
		}
		if (Localization.Exists(newText.shareDescription))
		{
			shareDescription = newText.shareDescription;
		}
		if (Localization.Exists(newText.shareCaption))
		{
			shareCaption = newText.shareCaption;
		}
	}
}
