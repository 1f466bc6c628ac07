// Stand-in for the game engine (UnityEngine): PlayerPrefs, written from the game's callers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // Kept in a JSON file in the data folder (StandIn.EngineHost.Reset), written on every change and on Save.
    // Each value is stored with its kind: "i:" int, "f:" float, "s:" string.
    public static class PlayerPrefs
    {
        const string FileName = "EnginePlayerPrefs.json";
        static Dictionary<string, string> s_Values;

        static string FilePath { get { return Path.Combine(Application.s_DataPath, FileName); } }

        internal static void Reset() { s_Values = null; }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values == null)
                    s_Values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return s_Values;
            }
        }

        static bool TryGet(string key, string kind, out string v)
        {
            v = null;
            if (!Values.TryGetValue(key, out string s) || !s.StartsWith(kind)) return false;
            v = s.Substring(kind.Length);
            return true;
        }
        /// <summary>
        /// The file is written on every change here, unlike Unity, which keeps changes in memory
        /// until Save or quit.
        /// </summary>
        static void Put(string key, string kind, string value) { Values[key] = kind + value; Save(); }

        public static int GetInt(string key, int defaultValue) { return TryGet(key, "i:", out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetInt(string key, int value) { Put(key, "i:", value.ToString(CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key, float defaultValue) { return TryGet(key, "f:", out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetFloat(string key, float value) { Put(key, "f:", value.ToString("R", CultureInfo.InvariantCulture)); }
        public static string GetString(string key, string defaultValue) { return TryGet(key, "s:", out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Put(key, "s:", value ?? ""); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.s_DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
