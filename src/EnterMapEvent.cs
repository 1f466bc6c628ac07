/// <summary>
/// Raised when the player enters a level map.
/// </summary>
public class EnterMapEvent : ZGameEvent
{
}
