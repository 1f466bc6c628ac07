/// <summary>
/// Raised when new inbox requests arrive.
/// </summary>
public class InboxNotificationEvent : ZGameEvent
{
}
