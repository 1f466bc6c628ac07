/// <summary>
/// Raised by InputTracker when a touch or drag starts.
/// </summary>
public class InputStartEvent : ZGameEvent
{
}
