/// <summary>
/// Raised after a gift popup is destroyed, so other UI can show again.
/// </summary>
public class RequestShowForPopupDestroy : ZGameEvent
{
}
