/// <summary>
/// Asks for the coin store to be opened.
/// </summary>
public class StartCoinStoreEvent : ZGameEvent
{
}
