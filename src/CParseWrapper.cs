using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Cloud save of the current user's server copy (zUser's Server store), one row per Facebook
/// player in the cloud data class "UserData" (fields "fbid", "zid", "data": the copy as JSON,
/// "savedTicks": when it was written, in ms since 1970). Login takes the row's copy when another device wrote it
/// after this one last saved, else sends this device's. Saves made in one frame go as one request.
/// </summary>
public static class CParseWrapper
{
	public enum EOperation
	{
		Login,
		SaveData,
		Logout
	}

	private const string USER_CLASS = "UserData";
	private const string LAST_SAVED_KEY = "ParseLastSavedTicks";

	public static bool IsLoggedIn { get; private set; }
	public static bool SplunkEventReporting { get; set; }

	private static string ms_sObjectId;
	private static zCurrentUser ms_User;
	private static bool ms_bSaveRequested;
	private static bool ms_bSaving;

	/// <summary>
	/// Once a frame (zUserManager): ends finished requests and sends a requested save.
	/// </summary>
	public static void Update()
	{
		ZParse.Process();
		if (ms_bSaveRequested && !ms_bSaving && IsLoggedIn)
		{
			ms_bSaveRequested = false;
			SendSave();
		}
	}

	public static void Login(zCurrentUser oUser)
	{
		string sFacebookID = oUser.getString(zUser.data.FacebookId, null);
		if (string.IsNullOrEmpty(sFacebookID))
		{
			ZEventSystem.Raise(new CParseOperationEvent(EOperation.Login, false));
			return;
		}
		ms_User = oUser;
		new ZParseQuery(USER_CLASS).WhereEqualTo("fbid", sFacebookID).RunAsync().Callback = op =>
		{
			if (op.Error != null)
			{
				Report(EOperation.Login, op.Error);
				ZEventSystem.Raise(new CParseOperationEvent(EOperation.Login, false));
				return;
			}
			IsLoggedIn = true;
			zGameData.lastSyncSucceeded = true;
			Hashtable oRow = op.Results != null && op.Results.Count > 0 ? op.Results[0] as Hashtable : null;
			if (oRow != null)
			{
				ms_sObjectId = oRow["objectId"] as string;
				long nServerTicks = (long)oRow.ExtractValue("savedTicks", 0.0);
				long nLocalTicks = long.Parse(LocalSaveData.getString(LAST_SAVED_KEY, "0"));
				Hashtable oData = ZMiniJSON.Decode(oRow["data"] as string) as Hashtable;
				if (oData != null && nServerTicks > nLocalTicks)
				{
					oUser.mergeServerData(oData);
					LocalSaveData.setString(LAST_SAVED_KEY, nServerTicks.ToString());
					oUser.save(UserDataStore.Local);
					ZEventSystem.Raise(new CParseMergeServerToLocalEvent());
				}
				else
				{
					ms_bSaveRequested = true;
				}
			}
			else
			{
				ms_bSaveRequested = true;
			}
			ZEventSystem.Raise(new CParseOperationEvent(EOperation.Login, true));
		};
	}

	public static void Logout()
	{
		if (!IsLoggedIn)
			return;
		IsLoggedIn = false;
		ms_sObjectId = null;
		ms_bSaveRequested = false;
		ZEventSystem.Raise(new CParseOperationEvent(EOperation.Logout, true));
	}

	/// <summary>
	/// Asks for the user's server copy to be sent on the next Update.
	/// </summary>
	public static void SaveData(zCurrentUser oUser)
	{
		ms_User = oUser;
		ms_bSaveRequested = true;
	}

	static void SendSave()
	{
		long nTicks = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		Hashtable oRow = new Hashtable();
		oRow["fbid"] = ms_User.getString(zUser.data.FacebookId, string.Empty);
		oRow["zid"] = ms_User.getString(zUser.data.zid, string.Empty);
		oRow["data"] = ZMiniJSON.Encode(ms_User.getServerData());
		oRow["savedTicks"] = nTicks;
		ms_bSaving = true;
		ZParseOperation oOperation = ms_sObjectId != null ? ZParse.UpdateAsync(USER_CLASS, ms_sObjectId, oRow) : ZParse.CreateAsync(USER_CLASS, oRow);
		oOperation.Callback = op =>
		{
			ms_bSaving = false;
			zGameData.lastSyncSucceeded = op.Error == null;
			if (op.Error == null)
			{
				if (ms_sObjectId == null && op.Object != null)
					ms_sObjectId = op.Object["objectId"] as string;
				LocalSaveData.setString(LAST_SAVED_KEY, nTicks.ToString());
			}
			else
			{
				Report(EOperation.SaveData, op.Error);
			}
			ZEventSystem.Raise(new CParseOperationEvent(EOperation.SaveData, op.Error == null));
		};
	}

	static void Report(EOperation eOperation, string sError)
	{
		if (!SplunkEventReporting)
			return;
		Hashtable oParams = new Hashtable();
		oParams.Add("class", "Parse");
		oParams.Add("operation", eOperation.ToString());
		ZSplunk.Error(sError, oParams);
	}
}
