/// <summary>
/// Customers that come with their own prefab instead of a pooled body (see OtherCustomerTypes).
/// </summary>
public enum CustomerTypes
{
	None = 0,
	Pirate,		// driven by PirateCustomerRopeHelper
}
