/// <summary>
/// Which copy of a user's data a read or write goes to: the device's, the server's, or both (reads
/// prefer the device's copy).
/// </summary>
public enum UserDataStore
{
	Local,
	Server,
	LocalAndServer
}
