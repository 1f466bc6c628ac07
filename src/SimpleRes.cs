using UnityEngine;

/// <summary>
/// Base of the game's single-instance resource assets (ScriptableObjects). LoadInstance reads the
/// asset (an "@bundle/path" from an asset bundle, else Resources) and keeps it as instance; an
/// asset that is a LoadSave is told Load() when it becomes the instance.
/// </summary>
public class SimpleRes<T> : ScriptableObject where T : SimpleRes<T>
{
	public interface LoadSave
	{
		void Load();
		void Save();
	}

	public static T instance { get; private set; }

	public static T Get { get { return instance; } }

	/// <summary>
	/// Loads the asset at sPath; nothing there leaves instance as it was.
	/// </summary>
	public static void LoadInstance(string sPath)
	{
		T oRes = Prefabber.Load<T>(sPath);
		if (oRes != null)
			SetInstance(oRes);
	}

	public static void SetInstance(T oRes)
	{
		instance = oRes;
		LoadSave oLoadSave = oRes as LoadSave;
		if (oLoadSave != null)
			oLoadSave.Load();
	}

	/// <summary>
	/// Forgets the instance (it is read again on next use); bSave lets a LoadSave store its state
	/// first.
	/// </summary>
	public static void ClearCache(bool bSave = false)
	{
		if (bSave)
		{
			LoadSave oLoadSave = instance as LoadSave;
			if (oLoadSave != null)
				oLoadSave.Save();
		}
		instance = null;
	}
}
