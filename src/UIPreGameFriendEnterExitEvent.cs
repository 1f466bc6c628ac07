/// <summary>
/// Raised when a friend enters or leaves the pregame screen.
/// </summary>
public class UIPreGameFriendEnterExitEvent : ZGameEvent
{
}
