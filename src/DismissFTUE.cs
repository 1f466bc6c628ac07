/// <summary>
/// Asks for the FTUE message on screen to be dismissed.
/// </summary>
public class DismissFTUE : ZGameEvent
{
}
