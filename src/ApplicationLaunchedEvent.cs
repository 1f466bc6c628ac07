/// <summary>
/// Raised once by zApplication when the app has started.
/// </summary>
public class ApplicationLaunchedEvent : ZGameEvent
{
}
