/// <summary>
/// Serializable pair of a zFriendFlixUser gift type and a quantity.
/// </summary>
[System.Serializable]
public class MapRewardGift {
    public zFriendFlixUser.GiftTypes m_Gift;
    public int m_Quantity;

    public MapRewardGift(zFriendFlixUser.GiftTypes giftType, int nQuantity) {
        m_Gift = giftType;
        m_Quantity = nQuantity;
    }
}
