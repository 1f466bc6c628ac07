/// <summary>
/// Raised when the screen size or aspect has changed.
/// </summary>
public class ScreenAspectChangeEvent : ZGameEvent
{
}
