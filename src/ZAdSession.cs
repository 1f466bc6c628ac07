/// <summary>
/// One ad play: its type and provider, whether the player clicked it, and how it ended.
/// </summary>
public class ZAdSession
{
	public ZAdSession(ZAdProvider.EAdTypes eType, string sProviderName)
	{
		Type = eType;
		ProviderName = sProviderName;
		Result = ZAdProvider.EAdResults.Fail;
	}

	public ZAdProvider.EAdTypes Type { get; private set; }
	public string ProviderName { get; private set; }
	public bool Clicked { get; set; }
	public ZAdProvider.EAdResults Result { get; set; }
	public bool Ended { get; set; }
}
