// Stand-in for the NGUI UI framework's Localization, written from the game's callers.
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Text by key in the current language, read from the CSV TextAsset Resources/Localization
/// (header "KEY,English,French,...", then one row a key). Strings merged in at run time take the
/// place of the file's. An unknown key gives back the key itself.
/// </summary>
public static class Localization
{
    static readonly Dictionary<string, string[]> ms_Empty = new Dictionary<string, string[]>();
    static Dictionary<string, string[]> ms_Dictionary = ms_Empty;
    static string[] ms_Languages = new string[0];
    static Dictionary<string, string> ms_Dynamic = new Dictionary<string, string>();
    static string ms_Language;
    static int ms_LanguageIndex = 0;

    /// <summary>The current language, one of the file's column names (the first by default).</summary>
    public static string language
    {
        get
        {
            Load();
            if (ms_Language == null && ms_Languages.Length > 0) ms_Language = ms_Languages[0];
            return ms_Language;
        }
        set
        {
            Load();
            ms_Language = value;
            int index = System.Array.IndexOf(ms_Languages, value);
            if (index < 0)
            {
                if (ms_Languages.Length > 0) Debug.LogWarning("Localization: no column for language " + value + ", using " + ms_Languages[0]);
                index = 0;
            }
            ms_LanguageIndex = index;
        }
    }

    public static bool Exists(string key)
    {
        Load();
        return key != null && (ms_Dynamic.ContainsKey(key) || ms_Dictionary.ContainsKey(key));
    }

    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(key)) return key;
        Load();
        string text;
        if (ms_Dynamic.TryGetValue(key, out text)) return text;
        string[] values;
        if (ms_Dictionary.TryGetValue(key, out values))
        {
            // A missing translation falls back to the first language's text.
            if (ms_LanguageIndex < values.Length && !string.IsNullOrEmpty(values[ms_LanguageIndex])) return values[ms_LanguageIndex];
            if (values.Length > 0 && !string.IsNullOrEmpty(values[0])) return values[0];
        }
        return key;
    }

    /// <summary>
    /// Takes the given run-time strings (id to an entry holding its text in a StringText field) as
    /// the ones that override the file; ids left out no longer override it.
    /// </summary>
    public static void MergeDynamicDictionary<T>(Dictionary<string, T> dynamicStrings)
    {
        ms_Dynamic.Clear();
        if (dynamicStrings == null) return;
        FieldInfo textField = typeof(T).GetField("StringText");
        foreach (KeyValuePair<string, T> kv in dynamicStrings)
        {
            object entry = kv.Value;
            string text = textField != null ? (entry != null ? textField.GetValue(entry) as string : null) : entry as string;
            ms_Dynamic[kv.Key] = text ?? "";
        }
    }

    /// <summary>Reads the file once it is there; while it is missing every key is unknown.</summary>
    static void Load()
    {
        if (ms_Dictionary != ms_Empty) return;
        TextAsset asset = Resources.Load("Localization") as TextAsset;
        if (asset == null) return;
        ms_Dictionary = new Dictionary<string, string[]>();
        List<List<string>> rows = ParseCsv(asset.text);
        if (rows.Count == 0) return;
        List<string> header = rows[0];
        ms_Languages = header.GetRange(1, header.Count - 1).ToArray();
        for (int i = 1; i < rows.Count; ++i)
        {
            List<string> row = rows[i];
            if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
            string[] values = new string[ms_Languages.Length];
            for (int c = 0; c < values.Length; ++c) values[c] = c + 1 < row.Count ? row[c + 1] : "";
            ms_Dictionary[row[0]] = values;
        }
        if (ms_Language != null) language = ms_Language;
    }

    /// <summary>CSV rows: commas split fields; a quoted field may hold commas, newlines and "" for a quote.</summary>
    static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char ch = text[i];
            if (quoted)
            {
                if (ch != '"') field.Append(ch);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
                else quoted = false;
            }
            else if (ch == '"') quoted = true;
            else if (ch == ',') { row.Add(field.ToString()); field.Length = 0; }
            else if (ch == '\n' || ch == '\r')
            {
                if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                row.Add(field.ToString());
                field.Length = 0;
                if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                row = new List<string>();
            }
            else field.Append(ch);
        }
        row.Add(field.ToString());
        if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
        return rows;
    }
}
