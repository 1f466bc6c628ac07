/// <summary>
/// Raised when the coin store is closed.
/// </summary>
public class HideCoinStoreEvent : ZGameEvent
{
}
