/// <summary>
/// The states of a gift popup.
/// </summary>
public enum GiftCollect
{
	locked,
	collectible,
	collecting
}
