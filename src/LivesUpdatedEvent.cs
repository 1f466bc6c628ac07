/// <summary>
/// Raised when the number of lives has changed.
/// </summary>
public class LivesUpdatedEvent : ZGameEvent
{
}
