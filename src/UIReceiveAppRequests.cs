using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The inbox of requests friends sent through Facebook: gifts to collect, gifts they ask for, and
/// puzzle-sharing requests (BeatPuzzle). The requests are fetched from "/me/apprequests", with the
/// unread in-game messages (the cloud's "Messages" rows sent to the player), and kept for all
/// (GetNumUnreadAppRequests). Setup lists them, one row each: a gift row's button sends
/// "acceptgift" (or "sendgift" for a friend's ask) with the row as owner; puzzle-sharing rows are
/// UIPuzzleSharingRequestReceived (help asked) and UIPuzzleSharingHelpReceived (help given).
/// </summary>
public class UIReceiveAppRequests : MonoBehaviour
{
	public enum State
	{
		SendOrCollectGifts
	}

	/// <summary>
	/// Seconds before the kept requests are fetched again.
	/// </summary>
	public const float REFRESH_SECONDS = 30.0f;

	public Transform m_Grid;
	public GameObject m_GiftRowPrefab;
	public GameObject m_HelpRequestRowPrefab;
	public GameObject m_HelpReceivedRowPrefab;
	/// <summary>
	/// Shown when there is nothing in the inbox.
	/// </summary>
	public GameObject m_EmptyGroup;

	private static List<AppRequest> ms_Requests = new List<AppRequest>();
	private static float ms_fLastFetch = float.MinValue;
	private static bool ms_bFetching;
	private static int ms_nFetches;

	private Dictionary<GameObject, AppRequest> m_Rows = new Dictionary<GameObject, AppRequest>();
	private int m_nBuiltFetch = -1;
	private ZEventBank m_EventBank;

	public State state { get; private set; }

	/// <summary>
	/// The kept requests (puzzle-sharing ones, or the others); fetches them again when they are
	/// older than REFRESH_SECONDS.
	/// </summary>
	public static int GetNumUnreadAppRequests(bool bPuzzleSharing)
	{
		if (Time.realtimeSinceStartup - ms_fLastFetch > REFRESH_SECONDS)
			Refresh();
		int nCount = 0;
		foreach (AppRequest request in ms_Requests)
		{
			if ((request.m_GiftType == zFriendFlixUser.GiftTypes.BeatPuzzle) == bPuzzleSharing)
				++nCount;
		}
		return nCount;
	}

	public static void Refresh()
	{
		if (ms_bFetching || !ZFacebook.IsLoggedIn)
			return;
		ms_bFetching = true;
		ms_fLastFetch = Time.realtimeSinceStartup;
		ZFacebook.API("/me/apprequests", ZFacebook.WebMethod.GET, OnRequestsFetched);
	}

	static void OnRequestsFetched(Wellezo.Dravalin.Misocial.Facebook.FacebookResult oResult)
	{
		List<AppRequest> requests = new List<AppRequest>();
		object oData;
		IList aData = oResult != null && oResult.Error == null && oResult.ResultDictionary != null && oResult.ResultDictionary.TryGetValue("data", out oData) ? oData as IList : null;
		if (aData != null)
		{
			foreach (object oEntry in aData)
			{
				AppRequest request = ToAppRequest(oEntry as IDictionary);
				if (request != null)
					requests.Add(request);
			}
		}
		string sFacebookID = zCurrentUser.instance.getString(zUser.data.FacebookId, string.Empty);
		new ZParseQuery("Messages").WhereEqualTo("to", sFacebookID).RunAsync().Callback = op =>
		{
			if (op.Results != null)
			{
				foreach (object oRow in op.Results)
				{
					AppRequest request = MessageToAppRequest(oRow as Hashtable);
					if (request != null)
						requests.Add(request);
				}
			}
			if (aData != null || op.Results != null)
				ms_Requests = requests;
			ms_bFetching = false;
			ms_nFetches++;
		};
	}

	/// <summary>
	/// An unread "Messages" row (already in the form AppRequest.fromJSON reads), keeping its
	/// objectId to mark it read.
	/// </summary>
	static AppRequest MessageToAppRequest(Hashtable oRow)
	{
		if (oRow == null || oRow["objectId"] == null || (oRow["read"] is bool && (bool)oRow["read"]))
			return null;
		Hashtable oRequest = new Hashtable(oRow);
		oRequest.Remove("objectId");
		oRequest["messageId"] = oRow["objectId"].ToString();
		AppRequest request = new AppRequest();
		request.fromJSON(ZMiniJSON.Encode(oRequest));
		return request;
	}

	/// <summary>
	/// A Graph API request ({id, from:{id,name}, message, created_time, data}) in the form
	/// AppRequest.fromJSON reads.
	/// </summary>
	static AppRequest ToAppRequest(IDictionary oEntry)
	{
		if (oEntry == null || oEntry["id"] == null)
			return null;
		Hashtable oRequest = new Hashtable();
		oRequest["id"] = oEntry["id"].ToString();
		oRequest["message"] = oEntry["message"] as string ?? string.Empty;
		DateTime dtCreated;
		string sCreated = oEntry["created_time"] as string;
		if (sCreated == null || !DateTime.TryParse(sCreated, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dtCreated))
			dtCreated = DateTime.UtcNow;
		oRequest["date"] = dtCreated.ToString(FBUtil.GetDateFormat(), CultureInfo.InvariantCulture);
		IDictionary oFrom = oEntry["from"] as IDictionary;
		if (oFrom != null)
		{
			oRequest["from"] = oFrom["id"] != null ? oFrom["id"].ToString() : null;
			oRequest["name"] = oFrom["name"] as string;
		}
		object oData = oEntry["data"];
		if (oData is string)
			oData = ZMiniJSON.Decode((string)oData);
		Hashtable oDataTable = ToHashtable(oData as IDictionary);
		if (oDataTable != null)
			oRequest["data"] = oDataTable;

		AppRequest request = new AppRequest();
		request.fromJSON(ZMiniJSON.Encode(oRequest));
		return request;
	}

	static Hashtable ToHashtable(IDictionary oDict)
	{
		if (oDict == null)
			return null;
		Hashtable h = new Hashtable();
		foreach (DictionaryEntry entry in oDict)
			h[entry.Key] = entry.Value;
		return h;
	}

	/// <summary>
	/// Forgets a handled request and deletes it from the inbox.
	/// </summary>
	static void Remove(AppRequest request)
	{
		ms_Requests.Remove(request);
		zFriendFlixUser.removeAppRequests(new List<AppRequest> { request });
	}

	/// <summary>
	/// Lists the kept requests and fetches them again; the list is built anew when they come.
	/// </summary>
	public void Setup(State eState)
	{
		state = eState;
		Build();
		Refresh();
	}

	void Update()
	{
		if (m_nBuiltFetch >= 0 && m_nBuiltFetch != ms_nFetches)
			Build();
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<GiftAcceptedEvent>(OnGiftAcceptedEvent)
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void Build()
	{
		Transform tParent = m_Grid != null ? m_Grid : transform;
		foreach (GameObject row in m_Rows.Keys)
			ZDestroy.Destroy(row);
		m_Rows.Clear();
		m_nBuiltFetch = ms_nFetches;

		foreach (AppRequest request in ms_Requests)
		{
			GameObject prefab = m_GiftRowPrefab;
			if (request.m_GiftType == zFriendFlixUser.GiftTypes.BeatPuzzle)
				prefab = request.m_IsRequest ? m_HelpRequestRowPrefab : m_HelpReceivedRowPrefab;
			if (prefab == null)
				continue;
			GameObject row = Prefabber.Build(prefab, tParent, true, false);
			m_Rows[row] = request;
			SetupRow(row, request);
		}
		UIGlobal.setActiveSafe(m_EmptyGroup, m_Rows.Count == 0);
		UIGrid grid = tParent.GetComponent<UIGrid>();
		if (grid != null)
			grid.repositionNow = true;
	}

	private void SetupRow(GameObject row, AppRequest request)
	{
		UIPuzzleSharingRequestReceived helpRequest = row.GetComponent<UIPuzzleSharingRequestReceived>();
		if (helpRequest != null)
		{
			helpRequest.Setup(request);
			return;
		}
		UIPuzzleSharingHelpReceived helpReceived = row.GetComponent<UIPuzzleSharingHelpReceived>();
		if (helpReceived != null)
		{
			helpReceived.Setup(request);
			return;
		}
		UIGlobal.setLabelTextSafe(row.GetComponentInChildren<UILabel>(), request.m_Msg);
		foreach (UIButtonZ button in row.GetComponentsInChildren<UIButtonZ>(true))
		{
			button.m_Owner = row;
			button.m_ClickCommand = request.m_IsRequest ? "sendgift" : "acceptgift";
		}
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		AppRequest request;
		GameObject row = e.buttonZ.m_Owner;
		if (row == null || !m_Rows.TryGetValue(row, out request))
			return;
		switch (e.buttonZ.m_ClickCommand)
		{
		case "acceptgift":
			request.acceptGift();
			RemoveRow(row, request);
			break;
		case "sendgift":
			if (request.m_From != null)
				zFriendFlixUser.sendAppRequestForGift(new List<zUser> { request.m_From }, request.m_GiftType, Mathf.Max(1, request.m_Quantity), (bSent, nSent, sResponse) => { }, false);
			RemoveRow(row, request);
			break;
		}
	}

	/// <summary>
	/// A request accepted elsewhere (e.g. by a puzzle-sharing row) leaves the inbox.
	/// </summary>
	void OnGiftAcceptedEvent(GiftAcceptedEvent e)
	{
		ms_Requests.Remove(e.m_Request);
	}

	private void RemoveRow(GameObject row, AppRequest request)
	{
		Remove(request);
		m_Rows.Remove(row);
		ZDestroy.Destroy(row);
		UIGlobal.setActiveSafe(m_EmptyGroup, m_Rows.Count == 0);
	}
}
