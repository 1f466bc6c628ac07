/// <summary>
/// Raised when the ice board starts sliding in.
/// </summary>
public class IcePushStartEvent : ZGameEvent
{
}
