/// <summary>
/// Plays ads through the providers of its ZAdSelector, one session at a time, and reports each
/// session's start and end.
/// </summary>
public class ZAdSystem
{
	public delegate void OnAdSessionFn(ZAdSession oSession);
	public event OnAdSessionFn OnAdStarted;
	public event OnAdSessionFn OnAdEnded;

	private ZAdSession m_oSession;
	private ZAdProvider m_oProvider;

	public ZAdSystem(ZAdSelector oSelector)
	{
		Selector = oSelector;
	}

	public ZAdSelector Selector { get; private set; }

	public bool IsPlaying()
	{
		return m_oSession != null;
	}

	/// <summary>
	/// Plays an ad of the type from the selected provider; null when none can play now (or an ad
	/// is already playing).
	/// </summary>
	public ZAdProvider Play(ZAdProvider.EAdTypes eType)
	{
		if (IsPlaying())
			return null;
		return Start(Selector.SelectProvider(eType), eType);
	}

	/// <summary>
	/// Plays an ad of the type from the named provider.
	/// </summary>
	public ZAdProvider Play(string sProviderName, ZAdProvider.EAdTypes eType)
	{
		if (IsPlaying())
			return null;
		return Start(Selector.SelectProvider(sProviderName, eType), eType);
	}

	public void OnApplicationPause(bool bPaused)
	{
		foreach (ZAdProvider oProvider in Selector.Providers)
		{
			if (oProvider != null && oProvider.Initialized)
				oProvider.OnApplicationPause(bPaused);
		}
	}

	private ZAdProvider Start(ZAdProvider oProvider, ZAdProvider.EAdTypes eType)
	{
		if (oProvider == null)
			return null;

		ZAdSession oSession = new ZAdSession(eType, oProvider.Name);
		m_oSession = oSession;
		m_oProvider = oProvider;
		if (OnAdStarted != null)
			OnAdStarted(oSession);
		oProvider.StartSession(eType, () => oSession.Clicked = true, eResult => End(oSession, eResult));
		return oProvider;
	}

	private void End(ZAdSession oSession, ZAdProvider.EAdResults eResult)
	{
		if (oSession.Ended)
			return;
		oSession.Ended = true;
		oSession.Result = eResult;
		if (m_oSession == oSession)
		{
			m_oProvider.EndSession();
			m_oSession = null;
			m_oProvider = null;
		}
		if (OnAdEnded != null)
			OnAdEnded(oSession);
	}
}
