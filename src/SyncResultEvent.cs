/// <summary>
/// Raised when a sync with the server has finished.
/// </summary>
public class SyncResultEvent : ZGameEvent
{
}
