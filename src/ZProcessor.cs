using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Calls registered delegates once a frame from one hidden object, for classes that are not
/// MonoBehaviours (save, Facebook timeouts, ad providers). The object is made on the first
/// Register, or is the ZProcessor placed in the boot scene.
/// </summary>
public class ZProcessor : MonoBehaviour
{
	public delegate void Delegate();

	private static List<Delegate> ms_Delegates = new List<Delegate>();
	private static ZProcessor ms_Instance;

	/// <summary>
	/// A delegate registered twice is called once.
	/// </summary>
	public static void Register(Delegate fn)
	{
		if (fn == null)
			return;
		lock (ms_Delegates)
		{
			if (!ms_Delegates.Contains(fn))
				ms_Delegates.Add(fn);
		}
		if (ms_Instance == null)
		{
			GameObject go = new GameObject("ZProcessor");
			DontDestroyOnLoad(go);
			go.AddComponent<ZProcessor>();
		}
	}

	public static void Unregister(Delegate fn)
	{
		lock (ms_Delegates)
		{
			ms_Delegates.Remove(fn);
		}
	}

	void Awake()
	{
		if (ms_Instance != null && ms_Instance != this)
		{
			Destroy(this);
			return;
		}
		ms_Instance = this;
	}

	void OnDestroy()
	{
		if (ms_Instance == this)
			ms_Instance = null;
	}

	void Update()
	{
		// A copy, since a delegate may register or unregister while the list runs.
		Delegate[] aDelegates;
		lock (ms_Delegates)
		{
			aDelegates = ms_Delegates.ToArray();
		}
		foreach (Delegate fn in aDelegates)
		{
			fn();
		}
	}
}
