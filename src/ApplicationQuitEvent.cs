/// <summary>
/// Raised by zApplication when the app is quitting.
/// </summary>
public class ApplicationQuitEvent : ZGameEvent
{
}
