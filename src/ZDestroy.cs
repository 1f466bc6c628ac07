using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Destroys game objects, at once or after a delay. An object from a ZPool goes back to its pool
/// instead. A delay normally runs on game time (stopping while Time.timeScale is 0); with
/// bIgnorePause it runs on real time.
/// </summary>
public static class ZDestroy
{
	private class Pending
	{
		public GameObject m_GameObject;
		public float m_fTime;
		public bool m_bRealtime;
	}

	private static List<Pending> ms_Pending = new List<Pending>();
	private static ZProcessor.Delegate ms_fnProcess = Process;

	public static void Destroy(GameObject go, float fDelay = 0.0f, bool bIgnorePause = false)
	{
		if (go == null)
			return;

		if (fDelay <= 0.0f)
		{
			DestroyNow(go);
			return;
		}

		Pending p = new Pending();
		p.m_GameObject = go;
		p.m_bRealtime = bIgnorePause;
		p.m_fTime = (bIgnorePause ? Time.realtimeSinceStartup : Time.time) + fDelay;
		ms_Pending.Add(p);
		ZProcessor.Register(ms_fnProcess);
	}

	private static void DestroyNow(GameObject go)
	{
		ZPooledGameObject pooled = go.GetComponent<ZPooledGameObject>();
		if (pooled != null && pooled.pool != null)
		{
			// Already back in its pool: nothing to do.
			if (pooled.pooledObjectActive)
				pooled.deactivate();
			return;
		}
		Object.Destroy(go);
	}

	private static void Process()
	{
		for (int i = 0; i < ms_Pending.Count; ++i)
		{
			Pending p = ms_Pending[i];
			float fNow = p.m_bRealtime ? Time.realtimeSinceStartup : Time.time;
			if (p.m_GameObject == null || fNow >= p.m_fTime)
			{
				ms_Pending.RemoveAt(i--);
				if (p.m_GameObject != null)
					DestroyNow(p.m_GameObject);
			}
		}
		if (ms_Pending.Count == 0)
			ZProcessor.Unregister(ms_fnProcess);
	}
}
