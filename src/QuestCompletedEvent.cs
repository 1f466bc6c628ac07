/// <summary>
/// Raised when a quest has been completed.
/// </summary>
public class QuestCompletedEvent : ZGameEvent
{
}
