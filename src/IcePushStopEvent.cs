/// <summary>
/// Raised when the ice board stops sliding.
/// </summary>
public class IcePushStopEvent : ZGameEvent
{
}
