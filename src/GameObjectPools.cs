/*
 * Keeps one pool for each prefab, keyed by the prefab object itself. Setup builds the map from the
 * serialized entry list, and AddEntry can add to it later. GetPool, TryBuild and IsPoolEmpty look
 * a prefab up in that map. SetBoardSize resizes only the entries flagged for board-size scaling.
 * Setup must run first, because it creates the map that every other method reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectPools : MonoBehaviour
{
	private GameObjectPools() { ms_nInstanceCount++; }
	~GameObjectPools() { ms_nInstanceCount--; }
	/// <summary>
	/// Raised by the constructor and lowered by the finalizer, so it counts objects constructed and
	/// not yet finalized.
	/// </summary>
	public static int				ms_nInstanceCount;
	public static GameObjectPools	get { get; set; }

	[System.Serializable]
	public struct Entry
	{
		public string		m_Name;
		public GameObject	m_Object;
		public int			m_PoolSize;
		public bool			m_HideOffScreen;
		/// <summary>
		/// When set, SetBoardSize replaces this pool's capacity with the ceiling of board count
		/// times m_BoardSizeMultiplier.
		/// </summary>
		public bool			m_SetByBoardSize;
		public float		m_BoardSizeMultiplier;
	}

	public List<Entry>		m_Objects;

	private Dictionary<GameObject, ZPool>		m_ObjectToPool;
	private Transform							m_tParent;

	public void Setup(Transform tParent)
	{
		m_tParent		 = tParent;
		// Replaces any earlier map, so calling Setup again drops the pools registered before.
		m_ObjectToPool	 = new Dictionary<GameObject, ZPool>();

		foreach(var pEntry in m_Objects)
			AddEntry(pEntry.m_Object, pEntry.m_PoolSize, pEntry.m_HideOffScreen);
	}

	/// <summary>
	/// Example: with a count of 10 and a multiplier of 1.25, the product is 12.5, which rounds up
	/// to a capacity of 13.
	/// </summary>
	public void SetBoardSize(int nCount)
	{
		var pEnd = m_Objects.GetEnumerator();
		while (pEnd.MoveNext())
		{
			Entry pEntry = pEnd.Current;
			if (pEntry.m_SetByBoardSize)
				SetBoardSize(pEntry.m_Object, Mathf.CeilToInt(nCount * pEntry.m_BoardSizeMultiplier));
		}
	}

	void SetBoardSize(GameObject pObject, int nCount)
	{
		// Prefabs that were never registered are skipped silently.
		if (!m_ObjectToPool.ContainsKey(pObject))
			return;

		var pPool = m_ObjectToPool[pObject];
		pPool.SetCapacity(nCount);
	}
	public void AddEntry(GameObject pObject, int nPoolSize, bool bHideOffScreen)
	{
		// A prefab that already has a pool keeps its first pool, and later size or hide settings
		// for it are ignored.
		if (m_ObjectToPool.ContainsKey(pObject))
			return;

		m_ObjectToPool.Add(pObject, new ZPool(pObject, m_tParent, nPoolSize, bHideOffScreen));
	}
	
	public ZPool GetPool(GameObject goPrefab)
	{
		ZPool tmp;
		// Leaves tmp null for an unknown prefab, so callers receive null.
		m_ObjectToPool.TryGetValue(goPrefab, out tmp);
		return tmp;
	}

	public GameObject TryBuild(GameObject goPrefab, Transform t = null, bool bAsChild = false, bool bBuildPool = false)
	{
		ZPool resultPool;
		// Returns null for an unregistered prefab rather than instantiating it.
		if (m_ObjectToPool.TryGetValue(goPrefab, out resultPool))
		{
			GameObject pGO = resultPool.Get().gameObject;
			return pGO;
		}

		return null;
	}
	
	public bool IsPoolEmpty(GameObject goPrefab)
	{
		ZPool resultSprite;
		if (m_ObjectToPool.TryGetValue(goPrefab, out resultSprite))
		{
			return resultSprite.available <= 0;
		}

		// An unregistered prefab is reported as empty.
		return true;
	}
}
