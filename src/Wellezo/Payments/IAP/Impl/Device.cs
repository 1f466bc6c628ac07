using System;

using Wellezo.Payments.IAP;

using UnityEngine;



namespace Wellezo.Payments.IAP.Impl
{
	/// <summary>
	/// Reports platform and store details through Unity SystemInfo, the application platform and
	/// Android JNI.
	/// </summary>
	public static class Device
	{
		/// <summary>
		/// Returns a device identifier which a game can use to identify devices.
		/// </summary>
		/// <value>
		/// The device identifier.
		/// </value>
		public static string DeviceId
		{
			get
			{
				return SystemInfo.deviceUniqueIdentifier;
			}
		}

		/// <summary>
		/// Gets the device operating system version.
		/// </summary>
		/// <value>The OS version.</value>
		public static string OsVersion {
			get
			{
				return SystemInfo.operatingSystem;
			}
		}

		/// <summary>
		/// Gets the model of the device.
		/// </summary>
		/// <value>The model.</value>
		public static string Model {
			get
			{
				return SystemInfo.deviceModel;
			}
		}

		/// <summary>
		/// Get the current operating system.
		/// </summary>
		public static OS Os
		{
			get
			{
				switch(Application.platform)
				{
				case RuntimePlatform.IPhonePlayer:
					{
						return OS.IOS;
					}
				case RuntimePlatform.Android:
					{
						return OS.Android;
					}
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WP8Player:
					{
						return OS.Windows;
					}
				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					{
						return OS.Web;
					}
				// Editors report iOS, matching the Apple store that Store returns for them.
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
					{
						return OS.IOS;
					}
				default:
					{
						return OS.Unknown;
					}
				}
			}
		}

		/// <summary>
		/// These lowercase names are what gets sent to services; any unmapped store gives
		/// "Unknown".
		/// </summary>
		public static string StoreName
		{
			get
			{
				switch(Store)
				{
				case Wellezo.Payments.IAP.Store.Apple:
				{
					return "apple";
				}
				case Wellezo.Payments.IAP.Store.GooglePlay:
				{
					return "google_play";
				}
				case Wellezo.Payments.IAP.Store.Amazon:
				{
					return "amazon";
				}
				case Wellezo.Payments.IAP.Store.Microsoft:
				{
					return "microsoft";
				}
				case Wellezo.Payments.IAP.Store.Facebook:
				{
					return "facebook";
				}
				default:
				{
					return "Unknown";
				}
				}
			}
		}

		/// <summary>
		/// Gets the store.
		/// 
		/// This is not the same as Device.Os. For example a device could be running
		/// Windows, and have apps from the Microsoft Store; this will return Store.Microsoft for that device.
		/// 
		/// </summary>
		public static Store Store
		{
			get
			{
				switch(Application.platform)
				{
				case RuntimePlatform.IPhonePlayer:
					{
						return Store.Apple;
					}
				case RuntimePlatform.Android:
					{
						// Any Android device whose manufacturer is not Amazon is treated as Google
						// Play.
						if (Device.IsAmazon()) 
						{
							return Store.Amazon;
						}
						else 
						{
							return Store.GooglePlay;
						}
					}
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WP8Player:
					{
						return Store.Microsoft;
					}
				case RuntimePlatform.OSXWebPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					{
						return Store.Facebook;
					}
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.WindowsEditor:
					{
						// Editors use the Apple store so the common IAP flow can be tested.
						return Store.Apple;
					}
				default:
					{
						return Store.Unknown;
					}
				}
			}
		}

		/// <summary>
		/// Gets the form factor.
		/// </summary>
		public static FormFactor FormFactor
		{
			get
			{
				var p = Application.platform;
				switch(p)
				{
				case RuntimePlatform.IPhonePlayer:
					{
						return FormFactor.Universal;
					}
				case RuntimePlatform.Android:
					{
						using (AndroidJavaObject activity = 
							new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
						{
							// Physical size is pixels divided by dpi; for example, 1080 px at 420
							// dpi is about 2.57 in, with 1920 px giving about 4.57 in and a
							// diagonal of about 5.2 in.
							AndroidJavaObject displayMetrics = activity.Call<AndroidJavaObject>("getResources").Call<AndroidJavaObject>("getDisplayMetrics");

							// Calculate physical size
							var widthInches = displayMetrics.Get<int>("widthPixels") / displayMetrics.Get<float>("xdpi");
							var heightInches = displayMetrics.Get<int>("heightPixels") / displayMetrics.Get<float>("ydpi");
							var diagonalInches = Math.Sqrt(Math.Pow(widthInches, 2) + Math.Pow(heightInches, 2));

							// A diagonal of 6 inches or more counts as a tablet.
							if (diagonalInches >= 6)
							{
								return FormFactor.Tablet;
							}
							
							return FormFactor.Phone;
						}
					}
				default:
					{
						// FormFactor unknown.
						return FormFactor.Universal;
					}
				}
			}
		}

		/// <summary>
		/// Returns string for Manufacturer
		/// </summary>
		public static string Manufacturer
		{
			get
			{
				// JNI calls need the current thread attached to the VM, since this may run off the
				// main thread.
				AndroidJNI.AttachCurrentThread();
				AndroidJavaClass jc = new AndroidJavaClass("android.os.Build");
				string manufacturer = jc.GetStatic<string>("MANUFACTURER");
				// The null check keeps IsAmazon from throwing when the manufacturer is missing.
				if(manufacturer == null)
				{
					return "unknown";
				}

				return manufacturer;
			}
		}

		/// <summary>
		/// Returns true if device is Amazon
		/// </summary>
		public static bool IsAmazon()
		{
			return Manufacturer.Equals("amazon", StringComparison.OrdinalIgnoreCase);
		}
	}
}
