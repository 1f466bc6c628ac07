/*
 * A UI action that closes the gift popup without collecting the gift.
 */
using UnityEngine;
using System.Collections;

public class UIActionGiftClosed : UIAction
{
	public UIGiftPresent	m_GiftUIComponent;

	public override IEnumerator Execute()
	{
		m_GiftUIComponent.CloseClicked();
		yield break;
	}
}
