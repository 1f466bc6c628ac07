/// <summary>
/// Asks for the coin store to be removed.
/// </summary>
public class RequestRemoveCoinStoreEvent : ZGameEvent
{
}
