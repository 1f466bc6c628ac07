/// <summary>
/// Raised when the title screen is entered.
/// </summary>
public class EnterTitleScreen : ZGameEvent
{
}
