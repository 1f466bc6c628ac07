/// <summary>
/// Raised before a gift popup is created, so other UI can hide.
/// </summary>
public class RequestHideForPopupCreate : ZGameEvent
{
}
