///////////////////////////////////////////////////////////////////////////////

using System;
using Wellezo.Core;
using Wellezo.Core.Util;
using UnityEngine;

using Wellezo.Dravalin.Services.Common;


namespace Wellezo.Dravalin.Services.Common
{
	public class RenrobexDeviceInfoDetector : IDeviceInfoDetector
	{
		// store a unique device ID in non-cloud storage
		const string m_DeviceIDKey = "UDID";
		
		static string ms_DeviceID;
		
		public RenrobexDeviceInfoDetector(Wellezo.Core.Util.IPreferences prefs)
		{
			// if we don't have the key, we need to delete everything!
			if (!prefs.HasKey(m_DeviceIDKey))
			{
				// A missing device key is treated as a fresh install, so every saved preference is
				// wiped before a new id is made.
				prefs.DeleteAll();
			}
			
			// now try to get the device id
			ms_DeviceID = prefs.GetString(m_DeviceIDKey, String.Empty);
			
			// generate device ID if we don't have one
			if (String.IsNullOrEmpty(ms_DeviceID))
			{
				// Made once and saved at once, so later runs reuse the same id until the
				// preferences are cleared.
				ms_DeviceID = Guid.NewGuid().ToString();
				prefs.SetString(m_DeviceIDKey, ms_DeviceID);
				prefs.Save();
			}
		}
		
		public ClientId ClientId
		{
			get { return ClientId.AndroidPhone; }
		}
		
		public String OperatingSystem
		{
			get { return SystemInfo.operatingSystem; }
		}
		
		public String DeviceModel
		{
			get { return SystemInfo.deviceModel; }
		}
		
		// Get the unique device (so we can re-identify it)
		private string GetDeviceID()
		{
			return ms_DeviceID;
		}
		
		public String DeviceUniqueIdentifier
		{
			get { return GetDeviceID();}
		}
		
		
	}
}
