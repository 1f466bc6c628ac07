/// <summary>
/// Raised when the starter pack has been bought.
/// </summary>
public class StarterPackBoughtEvent : ZGameEvent
{
}
