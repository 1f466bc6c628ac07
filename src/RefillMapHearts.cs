/// <summary>
/// Raised when the lives on the map have been refilled.
/// </summary>
public class RefillMapHearts : ZGameEvent
{
}
