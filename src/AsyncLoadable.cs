using System.Collections;

/// <summary>
/// An asset load that finishes over frames (from Resources or an asset bundle).
/// </summary>
public interface AsyncLoadable
{
	UnityEngine.Object m_Asset { get; }
	int m_Priority { get; set; }
	void LoadAsync(string assetname);
	IEnumerator Wait();
}
