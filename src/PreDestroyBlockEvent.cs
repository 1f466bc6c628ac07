/// <summary>
/// Raised before a matched block is destroyed.
/// </summary>
public class PreDestroyBlockEvent : ZGameEvent
{
}
