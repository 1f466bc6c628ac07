/*
 * Keeps a static registry of debug menu entries keyed by slash-separated paths. Each entry is a
 * DebugMenuItem holding an int, float, bool, string or action value. The Add methods build an item
 * and store it, replacing any item with the same key. Getters fall back to a caller default for
 * unknown keys, while setters and min/max calls index the dictionary directly and so throw
 * KeyNotFoundException for them. Radio button sets are bool items sharing a set ID, whose change
 * callback turns off the key selected before. GetDebugMenuItems lets a menu walk the paths one
 * directory level at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class DebugMenu
{
	public delegate void delRadioButton(string sKey, bool bValue);
	
	/// <summary>
	/// Items are stored through the indexer, so adding a key again replaces its item and the newest
	/// Add call wins.
	/// </summary>
	static Dictionary<string, DebugMenuItem>    content = new Dictionary<string, DebugMenuItem>();             // total list of items

    /// <summary>
    /// Last radio set ID handed out; it is pre-incremented, so the first set gets 1.
    /// </summary>
    static int m_nRadioButtonID;
    /// <summary>
    /// Maps each radio set ID to its change callback and its currently selected key.
    /// </summary>
    static Dictionary<int, RadioButtonSet> dictRadioButtons = new Dictionary<int, RadioButtonSet>();

    //
    // Interface
    //

    // Adding new items to the debug menu.
    // WARNING: all values get saved in PlayerPrefs
    public static void AddInt(string sKey, int nDefaultValue, int nMinValue, int nMaxValue, DebugMenuDelegate<int> valueUpdatedCallback = null, bool bKeepExistingValue = false, string sExtra = null, bool bVerifyCallback = true)
    {
        // Min and max are only stored on the item here; any clamping to them is left to
        // DebugMenuItem.
        DebugMenuItem item = new DebugMenuItem(sKey, nDefaultValue, bKeepExistingValue);
        item.ValueType = DebugMenuItem.Type.Int;
        item.Extra = sExtra;
        item.MinIntValue = nMinValue;
        item.MaxIntValue = nMaxValue;
        item.UpdateCallback = valueUpdatedCallback;
        content[sKey] = item;
    }
    public static void AddFloat(string sKey, float fDefaultValue, float fMinValue, float fMaxValue, DebugMenuDelegate<float> valueUpdatedCallback = null, bool bKeepExistingValue = false, string sExtra = null, bool bVerifyCallback = true)
    {
        DebugMenuItem item = new DebugMenuItem(sKey, fDefaultValue, bKeepExistingValue);
        item.ValueType = DebugMenuItem.Type.Float;
        item.UpdateCallback = valueUpdatedCallback;
        item.Extra = sExtra;
        item.MinFloatValue = fMinValue;
        item.MaxFloatValue = fMaxValue;
        content[sKey] = item;
    }
    public static void AddBool(string sKey, bool bDefaultValue, DebugMenuDelegate<bool> valueUpdatedCallback = null, bool bKeepExistingValue = false, string sExtra = null, bool bVerifyCallback = true)
    {
        DebugMenuItem item = new DebugMenuItem(sKey, bDefaultValue, bKeepExistingValue);
        item.ValueType = DebugMenuItem.Type.Bool;
        item.UpdateCallback = valueUpdatedCallback;
        item.Extra = sExtra;

        // Apply the callback initially based on current value
        item.UpdateBoolValue(item.GetBool(), true);
        // The initial callback above runs before the item is stored, so a callback that looks this
        // key up in content still sees any older item, or none.
        content[sKey] = item;
    }
    /// <summary>
    /// Add a debug menu function that acts as a button, triggers when pressed
    /// </summary>
    public static void AddAction(string sKey, DebugMenuDelegate<int> valueUpdatedCallback = null, string sExtra = null, bool bVerifyCallback = true)
    {
        var item = new DebugMenuItem(sKey);
        item.ValueType = DebugMenuItem.Type.Action;
        item.UpdateCallback = valueUpdatedCallback;
        item.Extra = sExtra;

        content[sKey] = item;
    }
    /// <summary>
    /// Add a debug menu function that handles strings
    /// </summary>
    public static void AddString(string sKey, string sDefaultValue, DebugMenuDelegate<string> valueUpdatedCallback = null, bool bKeepExistingValue = false, bool bVerifyCallback = true)
    {
        DebugMenuItem item = new DebugMenuItem(sKey, sDefaultValue, bKeepExistingValue);
        item.ValueType = DebugMenuItem.Type.String;
        item.UpdateCallback = valueUpdatedCallback;

        content[sKey] = item;
    }

    public static void RemoveStartsWith(string sItem)
    {
        // ToList takes a snapshot of the matching keys, because removing entries while enumerating
        // Keys would throw. An empty prefix matches and removes every item. Radio sets in
        // dictRadioButtons are left in place.
        foreach (var k in content.Keys.Where(k => k.StartsWith(sItem)).ToList())
        {
            content.Remove(k);
        }
    }

    /// <summary>
    /// Generates RadioButtons. Returns RadioButtonID
    /// </summary>
    public static int AddRadioButtons(IEnumerable<string> sKeys, string sInitialValue = null, delRadioButton callBack = null)
    {
        // Because the counter only grows, each call gets a fresh ID and the Add below does not
        // collide.
        int nID = ++m_nRadioButtonID;
        dictRadioButtons.Add(nID, new RadioButtonSet { m_rDelegate = callBack });

        AddRadioButtons(sKeys, nID);

        // The initial key must be one of sKeys or SetBool throws. Turning it on goes through
        // ValueChangeRadioButton, which records it as selected and calls callBack.
        if (!string.IsNullOrEmpty(sInitialValue))
        {
            SetBool(sInitialValue, true);
        }

        return nID;
    }

    public static void AddRadioButtons(IEnumerable<string> sKeys, int nID)
    {
        RadioButtonSet radioBtnSet;
        // An unknown ID returns silently, and none of the keys are added.
        if (!dictRadioButtons.TryGetValue(nID, out radioBtnSet)) { return; }

        foreach (var sKey in sKeys)
        {
            // Each key starts off false. RadioButtonID is assigned only after AddBool, so
            // AddBool's initial callback cannot yet find this set.
            AddBool(sKey, false, ValueChangeRadioButton, false, null, true);
            content[sKey].RadioButtonID = nID;
        }
    }

    static void ValueChangeRadioButton(bool bValue)
    {
        // The delegate passes only the bool, so the key is read from DebugMenuItem.instance.
        ValueChangeRadioButton(DebugMenuItem.instance.Key, bValue);
    }

    static void ValueChangeRadioButton(string sKey, bool bValue)
    {
        DebugMenuItem item;
        if (!content.TryGetValue(sKey, out item)) { return; }

        RadioButtonSet radioBtnSet;
        if (!dictRadioButtons.TryGetValue(item.RadioButtonID, out radioBtnSet)) { return; }

        // Example: with A selected, turning B on calls SetBool(A, false). That re-enters this
        // method for A, clears m_rSetKey and reports (A, false). Then B is recorded and (B, true)
        // is reported.
        if (bValue)
        {
            if (radioBtnSet.m_rSetKey != null)
            {
                SetBool(radioBtnSet.m_rSetKey, false);
                ZEventSystem.Raise(new DebugMenuRefreshEvent());   // send refresh event so debug menu refreshes the text
            }

            // This assignment must come after SetBool, because the nested call for the old key
            // resets m_rSetKey to null.
            radioBtnSet.m_rSetKey = sKey;
        }
        else
        {
            radioBtnSet.m_rSetKey = null;
        }

        // The callback fires for both on and off changes, and the old key's off change also
        // reaches it through the nested call.
        if (radioBtnSet.m_rDelegate != null)
        {
            radioBtnSet.m_rDelegate(sKey, bValue);
        }
    }
   

    //
    // Getters
    //
    public static int GetInt(string sKey, int nDefault = 0)
    {
        // Unknown keys return the caller's default. Note that GetBool defaults to true.
        if (content.ContainsKey(sKey))
        {
            return content[sKey].GetInt();
        }
        else
        {
            return nDefault;
        }
    }
    public static float GetFloat(string sKey, float fDefault = 0f)
    {
        if (content.ContainsKey(sKey))
        {
            return content[sKey].GetFloat();
        }
        else
        {
            return fDefault;
        }
    }
    public static bool GetBool(string sKey, bool bDefault = true)
    {
        if (content.ContainsKey(sKey))
        {
            return content[sKey].GetBool();
        }
        else
        {
            return bDefault;
        }
    }
    public static string GetString(string sKey, string sDefault = null)
    {
        if (content.ContainsKey(sKey))
        {
            return content[sKey].GetString();
        }
        else
        {
            return sDefault;
        }
    }

    //
    // Setters : WARNING: these will run both the set and the update delegate if one exists.
    public static int SetInt(string sKey, int nValue)
    {
        // Unknown keys throw KeyNotFoundException; the return value is whatever the item's setter
        // returns.
        return content[sKey].SetIntValue(nValue);
    }
    public static float SetFloat(string sKey, float fValue)
    {
        return content[sKey].UpdateFloatValue(fValue);
    }
    public static bool SetBool(string sKey, bool bValue)
    {
        return content[sKey].UpdateBoolValue(bValue, false);
    }
    public static string SetString(string sKey, string sValue)
    {
        return content[sKey].UpdateStringValue(sValue, false);
    }

    //
    // extra
    // NOTE: different to the Extra body, these are the min/max values that the individual items have
    public static void SetIntMinMaxValues(string sKey, int nMin, int nMax)
    {
        content[sKey].UpdateIntMinMaxValues(nMin, nMax);
    }
    public static void GetIntMinMaxValues(string sKey, out int nMin, out int nMax)
    {
        content[sKey].GetIntMinMaxValues(out nMin, out nMax);
    }
    public static void SetFloatMinMaxValues(string sKey, float fMin, float fMax)
    {
        content[sKey].UpdateFloatMinMaxValues(fMin, fMax);
    }
    public static void GetFloatMinMaxValues(string sKey, out float fMin, out float fMax)
    {
        content[sKey].GetFloatMinMaxValues(out fMin, out fMax);
    }

    public static void GetDebugMenuItems(string sDir, ref List<DebugMenuItem> list, ref Dictionary<string, string> childrenDirs)
    {
        // An empty directory means the root, where every key is considered.
        bool bRoot = sDir.Length == 0;
        if (!bRoot)
        {
            // The slash is appended so that "Gfx" matches "Gfx/..." but not "Gfxtra/...". Matching
            // is ordinal.
            sDir = sDir + "/";
        }
        foreach (var kvp in content)
        {
            string k = kvp.Key;
            if (bRoot || k.StartsWith(sDir, StringComparison.Ordinal))
            {
                if(!bRoot)
                {
                    k = k.Substring(sDir.Length);
                }

                // Example: with sDir "Gfx", key "Gfx/Shadows/On" becomes "Shadows/On" and yields
                // child directory "Shadows", while "Gfx/Quality" becomes "Quality" and its item is
                // listed.
                if(k.Contains("/"))
                {
                    var split = k.Split('/');
                    string sChildDir = split[0];
                    // The dictionary works as a set, so many keys under one child directory give a
                    // single entry holding only the first path segment.
                    childrenDirs[sChildDir] = sChildDir;
                }
                else
                {
                    // Results are appended to the caller's collections without clearing them, in
                    // dictionary enumeration order.
                    list.Add(kvp.Value);
                }
            }
        }
    }

    /// <summary>
    /// State for one radio set; m_rSetKey is null when no key in the set is on.
    /// </summary>
    class RadioButtonSet
    {
        public delRadioButton m_rDelegate;
        public string m_rSetKey;
    }
}
