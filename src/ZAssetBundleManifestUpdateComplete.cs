/// <summary>
/// Raised when the asset bundle manifest update has finished.
/// </summary>
public class ZAssetBundleManifestUpdateComplete : ZGameEvent
{
}
