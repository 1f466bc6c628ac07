using System;
using System.Globalization;

/// <summary>
/// One debug menu entry: a value of its type kept in WelmeRa.PlayerPrefs under "DebugMenu/" + key
/// (left out of saves), or an action. Changing a value runs its callback, during which instance is
/// the item.
/// </summary>
public class DebugMenuItem
{
	public enum Type
	{
		Action,
		Bool,
		Int,
		Float,
		String
	}

	private const string PREFS_ROOT = "DebugMenu/";

	/// <summary>
	/// The item whose callback is running.
	/// </summary>
	public static DebugMenuItem instance { get; private set; }

	public string Key { get; private set; }
	public Type ValueType { get; set; }
	public string Extra { get; set; }
	public Delegate UpdateCallback { get; set; }
	public int RadioButtonID { get; set; }
	public int MinIntValue { get; set; }
	public int MaxIntValue { get; set; }
	public float MinFloatValue { get; set; }
	public float MaxFloatValue { get; set; }

	private object m_Value;

	public DebugMenuItem(string sKey)
	{
		Key = sKey;
		ValueType = Type.Action;
	}

	/// <summary>
	/// bKeepExistingValue keeps a value stored earlier instead of the default.
	/// </summary>
	public DebugMenuItem(string sKey, object oDefault, bool bKeepExistingValue)
	{
		Key = sKey;
		m_Value = oDefault;
		string sPrefsKey = PREFS_ROOT + sKey;
		if (bKeepExistingValue && WelmeRa.PlayerPrefs.HasKey(sPrefsKey))
		{
			object oStored = WelmeRa.PlayerPrefs.GetObject(sPrefsKey, oDefault);
			if (oDefault == null || oStored.GetType() == oDefault.GetType())
				m_Value = oStored;
		}
		Store();
	}

	void Store()
	{
		if (m_Value == null)
			return;
		WelmeRa.PlayerPrefs.SetValue(PREFS_ROOT + Key, m_Value, m_Value.GetType());
	}

	public int GetInt() { return m_Value is int ? (int)m_Value : 0; }
	public float GetFloat() { return m_Value is float ? (float)m_Value : 0f; }
	public bool GetBool() { return m_Value is bool && (bool)m_Value; }
	public string GetString() { return m_Value != null ? Convert.ToString(m_Value, CultureInfo.InvariantCulture) : null; }

	void Callback<T>(T value)
	{
		DebugMenuDelegate<T> oCallback = UpdateCallback as DebugMenuDelegate<T>;
		if (oCallback == null)
			return;
		DebugMenuItem oPrevious = instance;
		instance = this;
		try { oCallback(value); }
		finally { instance = oPrevious; }
	}

	/// <summary>
	/// Runs an action (its callback gets n).
	/// </summary>
	public void Activate(int n)
	{
		Callback(n);
	}

	/// <summary>
	/// Sets the value and runs the callback; bInitial runs the callback without storing.
	/// </summary>
	public bool UpdateBoolValue(bool bValue, bool bInitial)
	{
		m_Value = bValue;
		if (!bInitial)
			Store();
		Callback(bValue);
		return bValue;
	}

	public int SetIntValue(int nValue)
	{
		m_Value = Math.Max(MinIntValue, Math.Min(MaxIntValue, nValue));
		Store();
		Callback((int)m_Value);
		return (int)m_Value;
	}

	public float UpdateFloatValue(float fValue)
	{
		m_Value = Math.Max(MinFloatValue, Math.Min(MaxFloatValue, fValue));
		Store();
		Callback((float)m_Value);
		return (float)m_Value;
	}

	public string UpdateStringValue(string sValue, bool bInitial)
	{
		m_Value = sValue;
		if (!bInitial)
			Store();
		Callback(sValue);
		return sValue;
	}

	public void UpdateIntMinMaxValues(int nMin, int nMax) { MinIntValue = nMin; MaxIntValue = nMax; }
	public void GetIntMinMaxValues(out int nMin, out int nMax) { nMin = MinIntValue; nMax = MaxIntValue; }
	public void UpdateFloatMinMaxValues(float fMin, float fMax) { MinFloatValue = fMin; MaxFloatValue = fMax; }
	public void GetFloatMinMaxValues(out float fMin, out float fMax) { fMin = MinFloatValue; fMax = MaxFloatValue; }
}
