/// <summary>
/// Raised when the user has logged out.
/// </summary>
public class LogoutEvent : ZGameEvent
{
}
