/*
 * A UI action that writes the configured string into the assigned label.
 */
using UnityEngine;
using System.Collections;

public class UIActionSetLabel : UIAction {

	public UILabel		m_LabelToSet;
	public string		m_SetTo;

	public override IEnumerator Execute()
	{
		m_LabelToSet.text = m_SetTo;
		yield break;
	}
}
