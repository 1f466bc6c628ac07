/// <summary>
/// Raised when a system dialog or FTUE message has been dismissed.
/// </summary>
public class DialogDismissed : ZGameEvent
{
}
