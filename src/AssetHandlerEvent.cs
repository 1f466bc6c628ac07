/// <summary>
/// Raised when the asset handler has new or removed downloaded files to pick up.
/// </summary>
public class AssetHandlerEvent : ZGameEvent
{
}
