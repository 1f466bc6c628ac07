/// <summary>
/// The state of the platform's in-app purchases.
/// </summary>
public static class ZPlatformPurchases
{
	/// <summary>
	/// True once the purchase client has initialized with the store and the catalog.
	/// </summary>
	public static bool iapSetupSucceeded
	{
		get { return zmeco.MecoInitDone; }
	}
}
