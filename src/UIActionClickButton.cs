/*
 * A UI action that fakes a click on the assigned button and finishes at once.
 */
using UnityEngine;
using System.Collections;

public class UIActionClickButton : UIAction {

	public UIButtonZ	m_ButtonToClick;

	public override IEnumerator Execute()
	{
		m_ButtonToClick.simulateClick();
		yield break;
	}
}
