/// <summary>
/// Raised when the user's level progress has changed.
/// </summary>
public class ProgressUpdatedEvent : ZGameEvent
{
}
