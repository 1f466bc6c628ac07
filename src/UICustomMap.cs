using UnityEngine;
using System;

/// <summary>
/// The UI settings of an event map: the popups it uses (m_UI), and the map it was set up for.
/// </summary>
public class UICustomMap : MonoBehaviour
{
	[Serializable]
	public class ui
	{
		public string m_OutOfLives;
	}

	public ui m_UI = new ui();

	public CustomLevelMap levelMap { get; private set; }

	public void Setup(CustomLevelMap map)
	{
		levelMap = map;
	}
}
