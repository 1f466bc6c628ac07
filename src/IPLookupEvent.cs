/// <summary>
/// Raised when the IP region lookup has finished.
/// </summary>
public class IPLookupEvent : ZGameEvent
{
}
