/// <summary>
/// Raised when the local friends list has been rebuilt.
/// </summary>
public class LocalFriendsListUpdatedEvent : ZGameEvent
{
}
