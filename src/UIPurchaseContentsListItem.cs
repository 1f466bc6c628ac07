using UnityEngine;

/// <summary>
/// One line of a purchase's contents (the prefab GiftDisplayRes names for a gift type): shows the
/// quantity.
/// </summary>
public class UIPurchaseContentsListItem : MonoBehaviour
{
	public UILabel m_Quantity;
	/// <summary>
	/// Format of the quantity text, e.g. "x{0}".
	/// </summary>
	public string m_Format = "x{0}";

	public int quantity { get; private set; }

	public void Setup(int nQuantity)
	{
		quantity = nQuantity;
		UIGlobal.setLabelTextSafe(m_Quantity, string.Format(m_Format, nQuantity));
	}
}
