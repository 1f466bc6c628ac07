/*
 * Gathers hardware, display and OS details about the running device and reports them twice: first
 * as a DeviceInfo event through ZSplunk.Event, then as a JSON POST queued on RenrobexServer.
 * DeviceID supplies the identifier for both. It is resolved once through Android JNI calls and
 * cached in a static field. Send reads every other value fresh on each call.
 */
using System.Collections;
using System.Text;
using UnityEngine;

// Sends a message to the Splunk server with info about the current device (for later analysis)
public class ZDeviceInfo
{
	private static string ms_sDeviceID;

	public static string DeviceID
	{
		get
		{
			// If the Java calls throw, the empty string is cached and never retried; if getString
			// returns null, the cache stays null and the next read tries again.
			if ( ms_sDeviceID == null ) {
				string sDeviceID = string.Empty;
				try {
					using ( AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) ) {
						using ( AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" ) ) {
							using ( AndroidJavaObject obj_Resolver = obj_Activity.Call<AndroidJavaObject>( "getContentResolver" ) ) {
								using ( AndroidJavaClass secure = new AndroidJavaClass( "android.provider.Settings$Secure" ) ) {
									sDeviceID = secure.CallStatic<string>( "getString", obj_Resolver, "android_id" );
								}
							}
						}
					}
				}
				catch ( System.Exception ) {
				}
				ms_sDeviceID = sDeviceID;
			}

			return ms_sDeviceID;
		}
	}

	public static void Send()
	{
		string osVersion = SystemInfo.operatingSystem;
		osVersion = osVersion.Replace( "Android OS ", string.Empty );

		string model = SystemInfo.deviceModel;
		// The first word of deviceModel is taken as the manufacturer, so "Acme X100 Pro" gives
		// manufacturer "Acme" and model "X100 Pro". With no space, or a leading space, the model
		// is left whole and the manufacturer is "<unknown>".
		int i = model.IndexOf( ' ' );
		string manufacturer;
		if ( i > 0 ) {
			manufacturer = model.Substring( 0, i );
			model = model.Substring( i + 1 );
		}
		else {
			manufacturer = "<unknown>";
		}

		int width = Screen.width;
		int height = Screen.height;
		// Width always ends up as the shorter side, so a 1920x1080 landscape screen reports width
		// 1080 and height 1920, the same as portrait.
		if ( height < width ) {
			int temp = width;
			width = height;
			height = temp;
		}

		Hashtable hashTable = new Hashtable();
		hashTable.Add( "manufacturer", manufacturer );
		hashTable.Add( "model", model );
		hashTable.Add( "cpuType", SystemInfo.processorType );
		hashTable.Add( "cpuCount", SystemInfo.processorCount );
		hashTable.Add( "cpuMemory", SystemInfo.systemMemorySize );
		hashTable.Add( "gpuName", SystemInfo.graphicsDeviceName );
		hashTable.Add( "gpuVersion", SystemInfo.graphicsDeviceVersion );
		hashTable.Add( "gpuVendor", SystemInfo.graphicsDeviceVendor );
		hashTable.Add( "gpuMemory", SystemInfo.graphicsMemorySize );
		hashTable.Add( "width", width );
		hashTable.Add( "height", height );
		hashTable.Add( "os", osVersion );
		// The event is sent before appid and deviceId are added, so only the server POST carries
		// those two keys; moving these lines would change the event payload.
		ZSplunk.Event( "DeviceInfo", ZDeviceInfo.DeviceID, hashTable );

		// Also report to the server
		hashTable.Add( "appid", zdkinit.AppID );
		hashTable.Add( "deviceId", ZDeviceInfo.DeviceID );
		string s = ZMiniJSON.Encode( hashTable, false );
		byte[] bytes = Encoding.UTF8.GetBytes( s );
		ZServerOperation server = new ZServerOperation();
		server.Method = "POST";
		server.PartialUrl = "DeviceInfo";
		server.Data = bytes;
		RenrobexServer.QueueOperation( server );
	}
}
