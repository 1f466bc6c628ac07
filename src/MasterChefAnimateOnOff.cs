/// <summary>
/// Raised when the master chef animates on or off screen.
/// </summary>
public class MasterChefAnimateOnOff : ZGameEvent
{
}
