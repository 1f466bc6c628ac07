/*
 * Shows heart and coin amounts on a shop help popup as plus-prefixed label text.
 */
using System.Xml.Serialization;
using UnityEngine;

public class ChefShopHelpPopup : MonoBehaviour
{
	public UILabel m_HeartsLabel;
	public UILabel m_CoinsLabel;

	public void Setup(int nNumHearts, int nNumCoins)
	{
		if (m_HeartsLabel != null)
		{
			m_HeartsLabel.text = "+" + nNumHearts;
			m_CoinsLabel.text = "+" + nNumCoins;
		}
	}
}
