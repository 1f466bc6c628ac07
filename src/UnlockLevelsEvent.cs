/// <summary>
/// Raised when levels have been unlocked.
/// </summary>
public class UnlockLevelsEvent : ZGameEvent
{
}
