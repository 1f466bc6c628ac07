/*
 * A UI action that starts gift collection on the linked gift popup and completes immediately.
 */
using UnityEngine;
using System.Collections;

public class UIActionGiftCollect : UIAction
{
	public UIGiftPresent	m_GiftUIComponent;

	public override IEnumerator Execute()
	{
		m_GiftUIComponent.CollectStarted();
		yield break;
	}
}
