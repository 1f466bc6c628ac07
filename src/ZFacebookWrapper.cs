/*
 * Adapts IFacebookWrapper calls to the static ZFacebook methods, so code written against the
 * interface drives the game's Facebook layer. GetZFacebook hands out one shared instance, and the
 * wrapper keeps no state of its own: its properties read ZFacebook or the SDK's current access
 * token. Init goes straight to the SDK's FB.Init, while login, Graph API, app request and feed
 * calls pass through ZFacebook, with WebMethod converted to ZFacebook's own enum.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.Net;
using Wellezo.Dravalin.Misocial.Facebook;

/// <summary>
/// IFacebookWrapper over the game's ZFacebook (which keeps one SDK call in flight and times calls
/// out), handed to the SDK's Facebook package by zpackages.
/// </summary>
public class ZFacebookWrapper : IFacebookWrapper
{
	private static ZFacebookWrapper ms_oInstance;

	/// <summary>
	/// The instance is created on the first call and reused afterwards, so every caller gets the
	/// same wrapper.
	/// </summary>
	public static IFacebookWrapper GetZFacebook()
	{
		if (ms_oInstance == null)
		{
			ms_oInstance = new ZFacebookWrapper();
		}
		return ms_oInstance;
	}

	public bool IsInitialized
	{
		get { return ZFacebook.IsInitialized; }
	}

	public bool IsLoggedIn
	{
		get { return ZFacebook.IsLoggedIn; }
	}

	public string AccessToken
	{
		get { return ZFacebook.AccessToken; }
	}

	public DateTime AccessTokenExpiresAt
	{
		get
		{
			Facebook.Unity.AccessToken oToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			// With no current SDK token, the expiry is DateTime.MinValue, a time already past.
			return oToken == null ? DateTime.MinValue : oToken.ExpirationTime;
		}
	}

	public void Init(string appId, Action onInitComplete = null)
	{
		// The SDK takes the app id from its settings, which zpackages read the same id from.
		Facebook.Unity.FB.Init(() =>
		{
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		});
	}

	public void LoginWithReadPermissions(List<string> oPermissions, Action<FacebookResult> onLoginComplete = null)
	{
		// The list is copied to an array for ZFacebook; a null list throws here.
		ZFacebook.LogInWithReadPermissions(oPermissions.ToArray(), onLoginComplete);
	}

	public void LoginWithPublishPermissions(List<string> oPermissions, Action<FacebookResult> onLoginComplete = null)
	{
		ZFacebook.LogInWithPublishPermissions(oPermissions.ToArray(), onLoginComplete);
	}

	public void API(string endpoint, WebMethod method, Action<FacebookResult> onComplete = null, Dictionary<string, string> arguments = null)
	{
		ZFacebook.API(endpoint, ConvertMethod(method), onComplete, arguments);
	}

	public void AppRequest(string message, string[] recipients = null, string data = null, Action<FacebookResult> onComplete = null, string title = null, int? maxRecipients = null, string[] excludeIds = null)
	{
		// ZFacebook.AppRequest takes its arguments in a different order, and its third argument is
		// always passed null.
		ZFacebook.AppRequest(message, recipients, null, excludeIds, maxRecipients, data, title, onComplete);
	}

	public void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Action<FacebookResult> onComplete = null)
	{
		ZFacebook.FeedShare(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, onComplete);
	}

	public void Logout()
	{
		ZFacebook.LogOut();
	}

	private static ZFacebook.WebMethod ConvertMethod(WebMethod eMethod)
	{
		switch (eMethod)
		{
			case WebMethod.Post:	return ZFacebook.WebMethod.POST;
			case WebMethod.Delete:	return ZFacebook.WebMethod.DELETE;
			// Any method other than Post or Delete, Get included, maps to GET.
			default:				return ZFacebook.WebMethod.GET;
		}
	}
}
