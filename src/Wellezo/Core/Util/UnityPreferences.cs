/*
 * Implements IPreferences by handing each call straight to PlayerPrefs with the same key, value
 * and default.
 */
using UnityEngine;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// IPreferences kept in the engine's PlayerPrefs (device storage, not the cloud save).
    /// </summary>
    public class UnityPreferences : IPreferences
    {
        public int GetInt(string key, int defaultVal = 0)
        {
            // The default comes back when the key is absent.
            return PlayerPrefs.GetInt(key, defaultVal);
        }

        public float GetFloat(string key, float defaultVal = 0)
        {
            return PlayerPrefs.GetFloat(key, defaultVal);
        }

        public string GetString(string key, string defaultVal = "")
        {
            // With no default given, a missing key reads as the empty string, which
            // AnonymousChannel treats as no stored account.
            return PlayerPrefs.GetString(key, defaultVal);
        }

        public void SetInt(string key, int val)
        {
            // Writes can stay in memory until Save is called.
            PlayerPrefs.SetInt(key, val);
        }

        public void SetFloat(string key, float val)
        {
            PlayerPrefs.SetFloat(key, val);
        }

        public void SetString(string key, string val)
        {
            PlayerPrefs.SetString(key, val);
        }

        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public void DeleteAll()
        {
            // Removes every PlayerPrefs key, including ones not written through this class.
            PlayerPrefs.DeleteAll();
        }

        public void Save()
        {
            // Writes pending changes to storage. AnonymousChannel calls it after each group of
            // account writes.
            PlayerPrefs.Save();
        }
    }
}
