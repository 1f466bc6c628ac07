using UnityEngine;
using System;

/// <summary>
/// A label counting down to a moment, as "H:MM:SS" (with days when more than one is left); it
/// stops at zero.
/// </summary>
public class UITimer : MonoBehaviour
{
	public UILabel m_Label;

	private DateTime m_End = DateTime.MinValue;
	private int m_nShownSeconds = -1;

	public void SetCountDownTo(DateTime end)
	{
		m_End = end;
		m_nShownSeconds = -1;
		Refresh();
	}

	void Awake()
	{
		if (m_Label == null)
			m_Label = GetComponent<UILabel>();
	}

	void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		TimeSpan left = m_End - DateTime.Now;
		int nSeconds = Mathf.Max(0, (int)Math.Ceiling(left.TotalSeconds));
		if (nSeconds == m_nShownSeconds)
			return;
		m_nShownSeconds = nSeconds;
		UIGlobal.setLabelTextSafe(m_Label, Format(nSeconds));
	}

	public static string Format(int nSeconds)
	{
		TimeSpan t = TimeSpan.FromSeconds(nSeconds);
		if (t.Days > 0)
			return string.Format("{0}d {1}:{2:00}:{3:00}", t.Days, t.Hours, t.Minutes, t.Seconds);
		return string.Format("{0}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
	}
}
