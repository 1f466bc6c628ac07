using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The game's button: a click raises a UIMessageEvent carrying m_ClickCommand and the data
/// fields, then runs the button's UIActions in order. A UIButton beside it that is disabled, or
/// UI input turned off through UIGlobal.EnableInput, blocks the click.
/// </summary>
public class UIButtonZ : MonoBehaviour
{
	public string m_ClickCommand;
	public int m_IntData;
	public string m_StringData;
	/// <summary>
	/// The object the button acts for, e.g. a list entry.
	/// </summary>
	public GameObject m_Owner;
	/// <summary>
	/// Where the button sits, for analytics (e.g. "map", "pregame").
	/// </summary>
	public string m_ButtonLocation;
	public List<UIAction> m_Actions = new List<UIAction>();

	void OnClick()
	{
		UIButton button = GetComponent<UIButton>();
		if (button != null && !button.isEnabled)
			return;
		if (UIGlobal.instance != null && !UIGlobal.instance.inputEnabled)
			return;
		simulateClick();
	}

	/// <summary>
	/// Acts as if the button were clicked.
	/// </summary>
	public void simulateClick()
	{
		if (!string.IsNullOrEmpty(m_ClickCommand))
			ZEventSystem.Raise(new UIMessageEvent(this));

		if (m_Actions != null && m_Actions.Count > 0 && this != null && gameObject.activeInHierarchy)
			StartCoroutine(crRunActions());
	}

	IEnumerator crRunActions()
	{
		foreach (UIAction action in m_Actions.ToArray())
		{
			if (action != null)
				yield return StartCoroutine(action.Execute());
		}
	}
}
