/// <summary>
/// Raised when the asset bundle manifest update starts.
/// </summary>
public class ZAssetBundleManifestUpdateStart : ZGameEvent
{
}
