/// <summary>
/// One ad network behind ZAdSystem. A provider says whether it has an ad of a type ready and
/// plays it; while a session runs, ZAdSystem sets m_fnOnAdClicked and m_fnOnAdEnded, which the
/// provider calls when the player clicks the ad and when the ad ends.
/// </summary>
public abstract class ZAdProvider
{
	public enum EAdTypes
	{
		Standard,
		Rewarded
	}

	public enum EAdResults
	{
		/// <summary>
		/// The ad was shown to its end.
		/// </summary>
		Success,
		/// <summary>
		/// A rewarded ad was watched and the network granted its reward.
		/// </summary>
		SuccessReward,
		Fail
	}

	public delegate void OnAdClickedFn();
	public delegate void OnAdEndedFn(EAdResults eResult);

	/// <summary>
	/// Null while no session of this provider runs.
	/// </summary>
	protected OnAdClickedFn m_fnOnAdClicked;
	protected OnAdEndedFn m_fnOnAdEnded;

	protected ZAdProvider(string sName)
	{
		Name = sName;
	}

	public string Name { get; private set; }
	public bool Initialized { get; private set; }

	/// <summary>
	/// Starts the network's SDK; ZAdSelector calls it once, when configuration first enables the
	/// provider.
	/// </summary>
	public abstract void Init();
	public abstract bool IsAdAvailable(EAdTypes eType);
	public abstract void Play(EAdTypes eType);

	/// <summary>
	/// Hook for networks that react to the app going to or coming from the background.
	/// </summary>
	public virtual void OnApplicationPause(bool bPaused)
	{
	}

	public void EnsureInit()
	{
		if (!Initialized)
		{
			Initialized = true;
			Init();
		}
	}

	/// <summary>
	/// Called by ZAdSystem: sets the session's callbacks and plays.
	/// </summary>
	public void StartSession(EAdTypes eType, OnAdClickedFn fnOnAdClicked, OnAdEndedFn fnOnAdEnded)
	{
		m_fnOnAdClicked = fnOnAdClicked;
		m_fnOnAdEnded = fnOnAdEnded;
		Play(eType);
	}

	/// <summary>
	/// Called by ZAdSystem when the session is over, so late network events end nothing more.
	/// </summary>
	public void EndSession()
	{
		m_fnOnAdClicked = null;
		m_fnOnAdEnded = null;
	}
}
