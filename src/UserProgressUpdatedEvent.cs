/// <summary>
/// Raised when the user's progress data has been updated.
/// </summary>
public class UserProgressUpdatedEvent : ZGameEvent
{
}
