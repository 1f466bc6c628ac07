/*
 * An asset that indexes prefab settings by ID and registers pools for them with the shared
 * GameObjectPools. Setup builds the ID map and must come before the other methods, which read it.
 * Subclasses hook in through the two virtual methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericObjectBaseRes : ScriptableObject
{
	[System.Serializable]
	public class PrefabInfo
	{
		public string		m_ID;
		public GameObject	m_Prefab;
		public int			m_PoolSize;
		public bool			m_PooledHideOffScreen;
		public bool			m_PoolSizeByBoardSize;
		public float		m_BoardSizeMultiplier;
	}
	
	public List<PrefabInfo>						m_BasePrefabInfoList;

	private Dictionary<string, PrefabInfo>		m_BasePrefabInfoDictionary;

	public void Setup()
	{
		m_BasePrefabInfoDictionary = new Dictionary<string, PrefabInfo>();

		foreach(var pPrefab in m_BasePrefabInfoList)
		{
			string sID = pPrefab.m_ID;
			// Assigning through the indexer means a duplicate ID keeps the last entry in the list
			// instead of throwing.
			m_BasePrefabInfoDictionary[sID] = pPrefab;
		}

		SetupInternal();
	}

	public GameObject GetBasePrefab(string sID)
	{
		PrefabInfo bi = null;
		m_BasePrefabInfoDictionary.TryGetValue(sID, out bi);
		if (bi == null)
			return null;

		return bi.m_Prefab;
	}

	public void TrySetupObjectPools()
	{
		foreach (var pKeyValuePair in m_BasePrefabInfoDictionary)
		{
			PrefabInfo bi  = pKeyValuePair.Value;
			// Entries with neither a fixed size nor board scaling get no pool. A board-scaled
			// entry is registered even at size 0, so SetupObjectPoolsBoardSize can size it later.
			if (bi.m_PoolSize <= 0 && !bi.m_PoolSizeByBoardSize)
				continue;

			GameObjectPools.get.AddEntry(bi.m_Prefab, bi.m_PoolSize, bi.m_PooledHideOffScreen);
		}

		TrySetupObjectPoolsInternal();
	}

	public void SetupObjectPoolsBoardSize(int nBoardSize)
	{
		foreach (var pKeyValuePair in m_BasePrefabInfoDictionary)
		{
			PrefabInfo bi  = pKeyValuePair.Value;
			if (!bi.m_PoolSizeByBoardSize)
				continue;

			var pool = GameObjectPools.get.GetPool(bi.m_Prefab);
			if (pool == null)
				continue;

			// Example: a board size of 8 times a multiplier of 1.5 gives a capacity of 12; a
			// result of 12.1 would round up to 13.
			pool.SetCapacity(Mathf.CeilToInt(nBoardSize * bi.m_BoardSizeMultiplier));
		}
	}

	protected virtual void SetupInternal() {}
	protected virtual void TrySetupObjectPoolsInternal() {}
}
