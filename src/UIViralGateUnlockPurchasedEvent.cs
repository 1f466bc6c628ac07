/// <summary>
/// Raised when a viral gate unlock has been bought.
/// </summary>
public class UIViralGateUnlockPurchasedEvent : ZGameEvent
{
}
