/// <summary>
/// The board entries that the CDN's board entry bundle brings (CDNResUpdater); Import makes the
/// downloaded copy the instance.
/// </summary>
public class BoardEntryLookup : SimpleRes<BoardEntryLookup>, CDNImportable
{
	public void Import()
	{
		SetInstance(this);
	}
}
