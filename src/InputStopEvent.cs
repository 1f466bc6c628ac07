/// <summary>
/// Raised by InputTracker when a touch or drag ends.
/// </summary>
public class InputStopEvent : ZGameEvent
{
}
