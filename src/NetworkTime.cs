using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// UTC time as the services server tells it (its HTTP Date header), carried forward by the real
/// time since. The first read starts the query; until it answers, now is null. A failed query is
/// tried again after RETRY_SECONDS.
/// </summary>
public static class NetworkTime
{
	private const float RETRY_SECONDS = 30f;
	private const string LAST_TIME_KEY = "NetworkTimeLast";

	private static DateTime? ms_ServerTime;
	private static float ms_fSyncRealtime;
	private static HTTP.Request ms_Request;
	private static float ms_fNextTry;

	public static DateTime? now
	{
		get
		{
			Poll();
			if (ms_ServerTime == null)
				return null;
			return ms_ServerTime.Value.AddSeconds(Time.realtimeSinceStartup - ms_fSyncRealtime);
		}
	}

	/// <summary>
	/// Network time, else the device's UTC time.
	/// </summary>
	public static DateTime nowFallback
	{
		get { return now ?? DateTime.UtcNow; }
	}

	/// <summary>
	/// Network time, else the device's UTC time but never before the last network time seen, so
	/// turning the clock back gains nothing.
	/// </summary>
	public static DateTime nowFallbackPV
	{
		get
		{
			DateTime? dtNow = now;
			if (dtNow != null)
				return dtNow.Value;
			DateTime dtLast = ParseDateTime(LocalSaveData.getString(LAST_TIME_KEY, null), DateTime.MinValue);
			return DateTime.UtcNow > dtLast ? DateTime.UtcNow : dtLast;
		}
	}

	static void Poll()
	{
		if (ms_ServerTime != null)
			return;
		if (ms_Request == null)
		{
			if (Time.realtimeSinceStartup < ms_fNextTry)
				return;
			string sUrl = new Wellezo.Dravalin.Services.Common.ServicesSettings(null, null).BaseUrl;
			if (string.IsNullOrEmpty(sUrl))
				return;
			ms_Request = new HTTP.Request("GET", sUrl);
			ms_Request.timeout = 15f;
			ms_Request.Send();
			return;
		}
		if (!ms_Request.isDone)
			return;
		HTTP.Request oRequest = ms_Request;
		ms_Request = null;
		string sDate;
		DateTime dtServer;
		if (oRequest.response != null && oRequest.response.headers.TryGetValue("Date", out sDate)
			&& DateTime.TryParse(sDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dtServer))
		{
			ms_ServerTime = DateTime.SpecifyKind(dtServer, DateTimeKind.Utc);
			ms_fSyncRealtime = Time.realtimeSinceStartup;
			LocalSaveData.setString(LAST_TIME_KEY, DateTimeToString(ms_ServerTime.Value));
		}
		else
		{
			ms_fNextTry = Time.realtimeSinceStartup + RETRY_SECONDS;
		}
	}

	/// <summary>
	/// Round-trip text of the time in UTC.
	/// </summary>
	public static string DateTimeToString(DateTime dt)
	{
		if (dt.Kind == DateTimeKind.Local)
			dt = dt.ToUniversalTime();
		return DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture);
	}

	public static DateTime ParseDateTime(string s, DateTime dtDefault)
	{
		DateTime dt;
		if (string.IsNullOrEmpty(s) || !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
			return dtDefault;
		return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
	}
}
