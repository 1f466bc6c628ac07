global using zFriendFlix.Data.Models;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace zFriendFlix.Data.Models
{
	/// <summary>
	/// A player, the current one or a friend, as a set of keyed values held twice: the device's copy
	/// (Local) and the copy kept on the server (Server). A user with a root key keeps its device
	/// copy in WelmeRa.PlayerPrefs under "root + key" and its server copy under "root +
	/// SERVER_DATA_KEY"; other users live in memory and are saved by zUserManager as JSON.
	/// </summary>
	public class zUser
	{
		public enum data
		{
			FirstName,
			LastName,
			FullName,
			username,
			Gender,
			FacebookId,
			FacebookIcon,
			HasAppInstalled,
			zid,
			ParseEmail,
			IAPCount,
			IAPCents
		}

		private const string SERVER_DATA_KEY = "@ServerData";

		public string localID { get; private set; }
		public bool isValid { get; private set; }

		protected string m_sRootKey;
		private Hashtable m_Local = new Hashtable();
		private Hashtable m_Server = new Hashtable();
		private Dictionary<string, Texture2D> m_Textures = new Dictionary<string, Texture2D>();

		public zUser(string sLocalID, string sRootKey)
		{
			localID = sLocalID;
			m_sRootKey = sRootKey;
			isValid = true;
			if (m_sRootKey != null)
			{
				Hashtable oServer = ZMiniJSON.Decode(WelmeRa.PlayerPrefs.GetString(m_sRootKey + SERVER_DATA_KEY)) as Hashtable;
				if (oServer != null)
					m_Server = oServer;
			}
		}

		public static string getUserDataKey(string sRootKey, string sKey)
		{
			return sRootKey + sKey;
		}

		//// Raw access ////

		protected object getValue(string sKey, UserDataStore eStore)
		{
			if (eStore != UserDataStore.Server)
			{
				if (m_sRootKey != null)
				{
					string sPrefsKey = getUserDataKey(m_sRootKey, sKey);
					if (WelmeRa.PlayerPrefs.HasKey(sPrefsKey))
						return WelmeRa.PlayerPrefs.GetObject(sPrefsKey, null);
				}
				else if (m_Local.ContainsKey(sKey))
				{
					return m_Local[sKey];
				}
				if (eStore == UserDataStore.Local)
					return null;
			}
			return m_Server[sKey];
		}

		protected void setValue(string sKey, object oValue, UserDataStore eStore)
		{
			if (!isValid)
				return;
			if (eStore != UserDataStore.Server)
			{
				if (m_sRootKey != null)
				{
					string sPrefsKey = getUserDataKey(m_sRootKey, sKey);
					if (oValue is int) WelmeRa.PlayerPrefs.SetInt(sPrefsKey, (int)oValue);
					else if (oValue is bool) WelmeRa.PlayerPrefs.SetBool(sPrefsKey, (bool)oValue);
					else if (oValue is float) WelmeRa.PlayerPrefs.SetFloat(sPrefsKey, (float)oValue);
					else WelmeRa.PlayerPrefs.SetString(sPrefsKey, oValue as string);
				}
				else
				{
					m_Local[sKey] = oValue;
				}
			}
			if (eStore != UserDataStore.Local)
				m_Server[sKey] = oValue;
		}

		public bool hasKey(string sKey, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			return getValue(sKey, eStore) != null;
		}

		public void remove(string sKey, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			if (eStore != UserDataStore.Server)
			{
				if (m_sRootKey != null)
					WelmeRa.PlayerPrefs.DeleteKey(getUserDataKey(m_sRootKey, sKey));
				else
					m_Local.Remove(sKey);
			}
			if (eStore != UserDataStore.Local)
				m_Server.Remove(sKey);
		}

		//// Typed access ////

		public string getString(string sKey, string sDefault = null, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			object o = getValue(sKey, eStore);
			return o == null ? sDefault : Convert.ToString(o, CultureInfo.InvariantCulture);
		}
		public string getString(data eKey, string sDefault = null, UserDataStore eStore = UserDataStore.LocalAndServer) { return getString(eKey.ToString(), sDefault, eStore); }

		public void setString(string sKey, string sValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setValue(sKey, sValue ?? string.Empty, eStore); }
		public void setString(data eKey, string sValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setString(eKey.ToString(), sValue, eStore); }

		public int getInt(string sKey, int nDefault = 0, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			object o = getValue(sKey, eStore);
			return o == null ? nDefault : getInt(o, nDefault);
		}
		public int getInt(data eKey, int nDefault = 0, UserDataStore eStore = UserDataStore.LocalAndServer) { return getInt(eKey.ToString(), nDefault, eStore); }

		public void setInt(string sKey, int nValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setValue(sKey, nValue, eStore); }
		public void setInt(data eKey, int nValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setInt(eKey.ToString(), nValue, eStore); }

		/// <summary>
		/// Adds nValue to the stored int (nDefault when missing) and returns the new total.
		/// </summary>
		public int addInt(string sKey, int nValue, int nDefault = 0, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			int nTotal = getInt(sKey, nDefault, eStore) + nValue;
			setInt(sKey, nTotal, eStore);
			return nTotal;
		}

		public bool getBool(string sKey, bool bDefault = false, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			object o = getValue(sKey, eStore);
			if (o == null) return bDefault;
			if (o is bool) return (bool)o;
			bool b;
			if (o is string && bool.TryParse((string)o, out b)) return b;
			return getInt(o, bDefault ? 1 : 0) != 0;
		}
		public bool getBool(data eKey, bool bDefault = false, UserDataStore eStore = UserDataStore.LocalAndServer) { return getBool(eKey.ToString(), bDefault, eStore); }

		public void setBool(string sKey, bool bValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setValue(sKey, bValue, eStore); }
		public void setBool(data eKey, bool bValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setBool(eKey.ToString(), bValue, eStore); }

		public float getFloat(string sKey, float fDefault = 0f, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			object o = getValue(sKey, eStore);
			float f;
			if (o == null) return fDefault;
			if (o is string) return float.TryParse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : fDefault;
			return o is IConvertible ? Convert.ToSingle(o, CultureInfo.InvariantCulture) : fDefault;
		}

		public void setFloat(string sKey, float fValue, UserDataStore eStore = UserDataStore.LocalAndServer) { setValue(sKey, fValue, eStore); }

		public DateTime getDate(string sKey, string sFormat, DateTime dtDefault, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			DateTime dt;
			return LocalSaveData.ParseDate(getString(sKey, null, eStore), sFormat, out dt) ? dt : dtDefault;
		}

		public void setDate(string sKey, DateTime dtValue, string sFormat, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			setString(sKey, dtValue.ToString(sFormat, CultureInfo.InvariantCulture), eStore);
		}

		/// <summary>
		/// Int lists are kept as comma-separated text.
		/// </summary>
		public List<int> getListInt(string sKey, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			List<int> oList = new List<int>();
			string s = getString(sKey, string.Empty, eStore);
			foreach (string sItem in s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int n;
				if (int.TryParse(sItem, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
					oList.Add(n);
			}
			return oList;
		}

		public void setListInt(string sKey, List<int> oList, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			setString(sKey, string.Join(",", oList.ConvertAll(n => n.ToString(CultureInfo.InvariantCulture)).ToArray()), eStore);
		}

		/// <summary>
		/// A value kept as a JSON object; null when missing, empty or not an object.
		/// </summary>
		public Dictionary<string, object> getDictionary(string sKey, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			Hashtable oTable = ZMiniJSON.Decode(getString(sKey, null, eStore)) as Hashtable;
			if (oTable == null)
				return null;
			Dictionary<string, object> oDict = new Dictionary<string, object>();
			foreach (DictionaryEntry de in oTable)
				oDict[de.Key.ToString()] = de.Value;
			return oDict;
		}

		public void setDictionary(string sKey, Dictionary<string, object> oDict, UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			setString(sKey, ZMiniJSON.Encode(new Hashtable(oDict)), eStore);
		}

		/// <summary>
		/// A stored or decoded number as an int: JSON numbers are doubles, text is parsed.
		/// </summary>
		public static int getInt(object o, int nDefault = 0)
		{
			if (o == null || o is bool) return o == null ? nDefault : ((bool)o ? 1 : 0);
			double d;
			if (o is string) return double.TryParse((string)o, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : nDefault;
			return o is IConvertible ? (int)Convert.ToDouble(o, CultureInfo.InvariantCulture) : nDefault;
		}

		//// Identity ////

		public bool isFacebookuser()
		{
			return !string.IsNullOrEmpty(getString(data.FacebookId, null));
		}

		/// <summary>
		/// Called when the user is dropped: its data and icon files go, later writes are ignored.
		/// </summary>
		public void invalidate()
		{
			foreach (string sBase in new string[] { "HeadTexture", data.FacebookIcon.ToString() })
			{
				try { System.IO.File.Delete(getLocalIconFilename(sBase)); }
				catch (Exception) { }
			}
			m_Textures.Clear();
			m_Local.Clear();
			m_Server.Clear();
			isValid = false;
		}

		//// Icons ////

		public string getLocalIconFilename(string sIconBase)
		{
			return string.Format("{0}/zUser_{1}_{2}.png", Application.persistentDataPath, localID, sIconBase);
		}

		/// <summary>
		/// The icon in memory, else read from its file; null when there is none.
		/// </summary>
		public Texture2D getTexture2D(string sIconBase)
		{
			Texture2D oTexture;
			if (m_Textures.TryGetValue(sIconBase, out oTexture))
				return oTexture;
			byte[] aData;
			if (ZFileUtils.ReadFileBytes(getLocalIconFilename(sIconBase), out aData) != null || aData == null)
				return null;
			oTexture = new Texture2D(2, 2);
			if (!oTexture.LoadImage(aData))
				return null;
			m_Textures[sIconBase] = oTexture;
			return oTexture;
		}

		/// <summary>
		/// Replaces the icon in memory (and tells listeners); null drops it and its file.
		/// </summary>
		public void setTexture2D(string sIconBase, Texture2D oTexture)
		{
			if (oTexture == null)
			{
				m_Textures.Remove(sIconBase);
				ZFileUtils.DeleteFile(getLocalIconFilename(sIconBase));
				return;
			}
			m_Textures[sIconBase] = oTexture;
			ZEventSystem.Raise(new zUserIconUpdated(this));
		}

		/// <summary>
		/// Lets go of the icon in memory (its file stays, to be read again on next use).
		/// </summary>
		public void unloadIcon(data eIcon)
		{
			m_Textures.Remove(eIcon.ToString());
		}

		/// <summary>
		/// Writes the icon in memory to its file; with bServer its PNG is also put in the server
		/// copy (as base64) so it follows the player.
		/// </summary>
		public void saveIcon(string sIconBase, bool bServer)
		{
			Texture2D oTexture;
			if (!m_Textures.TryGetValue(sIconBase, out oTexture) || oTexture == null)
				return;
			byte[] aPNG = oTexture.EncodeToPNG();
			string sFile = getLocalIconFilename(sIconBase);
			if (ZFileUtils.CreatePath(System.IO.Path.GetDirectoryName(sFile)) == null)
				ZFileUtils.SaveFile(sFile, aPNG);
			if (bServer)
				setString(sIconBase + "PNG", Convert.ToBase64String(aPNG), UserDataStore.Server);
		}

		//// Persistence ////

		/// <summary>
		/// Writes the chosen copies: the device copy to disk, the server copy to disk and, for the
		/// current user, on to the server.
		/// </summary>
		public virtual void save(UserDataStore eStore = UserDataStore.LocalAndServer)
		{
			if (m_sRootKey == null)
			{
				if (zUserManager.instance != null)
					zUserManager.instance.saveUsers();
				return;
			}
			if (eStore != UserDataStore.Local)
				WelmeRa.PlayerPrefs.SetString(m_sRootKey + SERVER_DATA_KEY, ZMiniJSON.Encode(m_Server));
			WelmeRa.PlayerPrefs.Flush();
		}

		/// <summary>
		/// The server copy, for sending.
		/// </summary>
		public Hashtable getServerData()
		{
			return new Hashtable(m_Server);
		}

		/// <summary>
		/// Takes the server's copy, key by key, into the server copy and the device copy.
		/// </summary>
		public void mergeServerData(Hashtable oServerData)
		{
			foreach (DictionaryEntry de in oServerData)
			{
				object oValue = de.Value;
				if (oValue is double)
				{
					double d = (double)oValue;
					oValue = d == Math.Floor(d) && Math.Abs(d) < int.MaxValue ? (object)(int)d : (float)d;
				}
				setValue(de.Key.ToString(), oValue, UserDataStore.LocalAndServer);
			}
		}

		/// <summary>
		/// {"Local": {...}, "Server": {...}}; bServerOnly leaves the device copy out.
		/// </summary>
		public string toJSON(bool bServerOnly)
		{
			Hashtable oRoot = new Hashtable();
			oRoot["Server"] = m_Server;
			if (!bServerOnly)
				oRoot["Local"] = m_sRootKey == null ? m_Local : new Hashtable();
			return ZMiniJSON.Encode(oRoot, false);
		}

		public static zUser loadFromJSON(string sJSON, string sLocalID, string sRootKey)
		{
			zUser oUser = new zUser(sLocalID, sRootKey);
			Hashtable oRoot = ZMiniJSON.Decode(sJSON) as Hashtable;
			if (oRoot != null)
			{
				Hashtable oServer = oRoot["Server"] as Hashtable;
				Hashtable oLocal = oRoot["Local"] as Hashtable;
				if (oServer != null)
					oUser.m_Server = oServer;
				if (oLocal != null)
				{
					foreach (DictionaryEntry de in oLocal)
						oUser.setValue(de.Key.ToString(), de.Value, UserDataStore.Local);
				}
			}
			return oUser;
		}
	}
}
