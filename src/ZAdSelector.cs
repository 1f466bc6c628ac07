using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Picks the provider for an ad play. A configuration (JSON) names, for each ad type, the
/// providers that may serve it in order of preference, e.g.
/// {"Standard": ["AppLovin", "Zade"], "Rewarded": ["AppLovin"]}; the first of them with an ad
/// ready is picked. Nothing is configured until Configure succeeds.
/// </summary>
public class ZAdSelector
{
	public enum ESelectionFailedReasons
	{
		/// <summary>
		/// The provider is not configured for the ad type.
		/// </summary>
		NotConfigured,
		/// <summary>
		/// The provider has no ad of the type ready.
		/// </summary>
		NotAvailable
	}

	public delegate void OnSelectionFailedFn(ZAdProvider oProvider, ZAdProvider.EAdTypes eType, ESelectionFailedReasons eReason);
	public event OnSelectionFailedFn OnSelectionFailed;

	private ZAdProvider[] m_aProviders;
	private Dictionary<ZAdProvider.EAdTypes, List<ZAdProvider>> m_Config = new Dictionary<ZAdProvider.EAdTypes, List<ZAdProvider>>();

	public ZAdSelector(ZAdProvider[] aProviders)
	{
		m_aProviders = aProviders;
	}

	public IEnumerable<ZAdProvider> Providers { get { return m_aProviders; } }

	/// <summary>
	/// Replaces the configuration. False, keeping the old one, when the text is not a JSON object
	/// or names no known provider for a known ad type. Providers it enables are initialized.
	/// </summary>
	public bool Configure(string sConfig)
	{
		Hashtable oConfig = ZMiniJSON.Decode(sConfig) as Hashtable;
		if (oConfig == null)
			return false;

		var newConfig = new Dictionary<ZAdProvider.EAdTypes, List<ZAdProvider>>();
		foreach (DictionaryEntry entry in oConfig)
		{
			ZAdProvider.EAdTypes eType;
			ArrayList aNames = entry.Value as ArrayList;
			if (aNames == null || !System.Enum.TryParse(entry.Key.ToString(), out eType))
				continue;
			var providers = new List<ZAdProvider>();
			foreach (object oName in aNames)
			{
				ZAdProvider oProvider = Find(oName as string);
				if (oProvider != null && !providers.Contains(oProvider))
					providers.Add(oProvider);
			}
			if (providers.Count > 0)
				newConfig[eType] = providers;
		}
		if (newConfig.Count == 0)
			return false;

		m_Config = newConfig;
		foreach (List<ZAdProvider> providers in m_Config.Values)
			providers.ForEach(p => p.EnsureInit());
		return true;
	}

	public bool IsProviderAvailableForAdType(string sProviderName, ZAdProvider.EAdTypes eType)
	{
		List<ZAdProvider> providers;
		return m_Config.TryGetValue(eType, out providers) && providers.Exists(p => p.Name == sProviderName);
	}

	/// <summary>
	/// Whether a configured provider has an ad of the type ready.
	/// </summary>
	public bool CanSelectProvider(ZAdProvider.EAdTypes eType)
	{
		List<ZAdProvider> providers;
		return m_Config.TryGetValue(eType, out providers) && providers.Exists(p => p.IsAdAvailable(eType));
	}

	/// <summary>
	/// The first configured provider with an ad ready, or null; each configured provider passed
	/// over is reported through OnSelectionFailed.
	/// </summary>
	public ZAdProvider SelectProvider(ZAdProvider.EAdTypes eType)
	{
		List<ZAdProvider> providers;
		if (!m_Config.TryGetValue(eType, out providers))
			return null;
		foreach (ZAdProvider oProvider in providers)
		{
			if (oProvider.IsAdAvailable(eType))
				return oProvider;
			Failed(oProvider, eType, ESelectionFailedReasons.NotAvailable);
		}
		return null;
	}

	/// <summary>
	/// The named provider when it is configured for the type and has an ad ready, or null.
	/// </summary>
	public ZAdProvider SelectProvider(string sProviderName, ZAdProvider.EAdTypes eType)
	{
		ZAdProvider oProvider = Find(sProviderName);
		if (oProvider == null)
			return null;
		if (!IsProviderAvailableForAdType(sProviderName, eType))
		{
			Failed(oProvider, eType, ESelectionFailedReasons.NotConfigured);
			return null;
		}
		if (!oProvider.IsAdAvailable(eType))
		{
			Failed(oProvider, eType, ESelectionFailedReasons.NotAvailable);
			return null;
		}
		return oProvider;
	}

	private ZAdProvider Find(string sName)
	{
		foreach (ZAdProvider oProvider in m_aProviders)
		{
			if (oProvider != null && oProvider.Name == sName)
				return oProvider;
		}
		return null;
	}

	private void Failed(ZAdProvider oProvider, ZAdProvider.EAdTypes eType, ESelectionFailedReasons eReason)
	{
		if (OnSelectionFailed != null)
			OnSelectionFailed(oProvider, eType, eReason);
	}
}
