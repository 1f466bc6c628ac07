/// <summary>
/// Asks the debug menu to refresh its text.
/// </summary>
public class DebugMenuRefreshEvent : ZGameEvent
{
}
