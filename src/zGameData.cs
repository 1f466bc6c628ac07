/// <summary>
/// State of the player's game data with the server.
/// </summary>
public static class zGameData
{
	/// <summary>
	/// Whether the game's data came in at the last sync: the game config at load, then each cloud
	/// save or friends' data exchange.
	/// </summary>
	public static bool lastSyncSucceeded { get; set; }
}
