/// <summary>
/// A resource that a CDN asset bundle can bring a newer copy of; Import takes the copy in.
/// </summary>
public interface CDNImportable
{
	void Import();
}
