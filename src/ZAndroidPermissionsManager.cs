using System;
using UnityEngine;

/// <summary>
/// Android runtime permissions. Other platforms have none to ask for, so every permission counts
/// as granted there.
/// </summary>
public static class ZAndroidPermissionsManager
{
	private const string PROXY_CLASS_NAME = "com.renrobexplugin.PermissionsManager";

	/// <summary>
	/// Tells callback whether the app holds the permission, asking the player when it doesn't.
	/// </summary>
	public static void CheckOrRequestPermission(string sPermission, Action<bool> callback)
	{
		bool bGranted = true;
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass oProxy = new AndroidJavaClass(PROXY_CLASS_NAME))
			{
				bGranted = oProxy.GetRawClass() != IntPtr.Zero && oProxy.CallStatic<bool>("checkOrRequestPermission", sPermission);
			}
		}
		if (callback != null)
			callback(bGranted);
	}
}
