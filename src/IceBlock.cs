using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A block of ice frozen over a rectangle of spots: the pieces under it cannot move or be hit
/// until hits on its spots break all its layers.
/// </summary>
public class IceBlock : MonoBehaviour
{
	public int m_Layers = 1;

	CRBlock m_Block;
	List<BoardSpot> m_Spots = new List<BoardSpot>();

	public static List<IceBlock> BuildAll(List<PuzzleLevel.IceBlockData> dataList)
	{
		List<IceBlock> l = new List<IceBlock>();
		if (dataList == null)
			return l;
		Puzzle puzzle = Puzzle.get;
		GameObject prefab = Game.Get.levelSetPrefabs.getPrefab(CommonLevelSetRes.ePrefabTypes.IceBlock1);
		foreach (PuzzleLevel.IceBlockData d in dataList)
		{
			GameObject go = (prefab != null) ? Prefabber.Build(prefab, puzzle.transform, true, false) : new GameObject("IceBlock");
			if (prefab == null)
				go.transform.parent = puzzle.transform;
			IceBlock ice = go.GetComponent<IceBlock>() ?? go.AddComponent<IceBlock>();
			ice.Setup(new CRBlock(new CRPair(d.m_TopLeft), new CRPair(d.m_BottomRight)), d.m_Layers);
			l.Add(ice);
		}
		return l;
	}

	void Setup(CRBlock block, int nLayers)
	{
		Puzzle puzzle = Puzzle.get;
		m_Block = block;
		m_Layers = Mathf.Max(1, nLayers);
		Vector3 v = (puzzle.CalcPos(block.min) + puzzle.CalcPos(block.max)) * 0.5f;
		v.z = transform.localPosition.z;
		transform.localPosition = v;
		foreach (BoardSpot bs in puzzle.GetBoardSpots(block.min, block.max))
		{
			if (bs.offBoard)
				continue;
			bs.IceBlockSet(this);
			m_Spots.Add(bs);
		}
	}

	/// <summary>A hit on one of its spots breaks nHits layers; the last one frees every spot.</summary>
	public void Hit(BoardSpot bs, int nHits)
	{
		if (m_Layers <= 0)
			return;
		m_Layers = (nHits >= m_Layers) ? 0 : m_Layers - nHits;
		if (m_Layers > 0)
		{
			ZEventSystem.Raise(new IceBlockEvent(IceBlockEvent.eActions.hit));
			return;
		}
		foreach (BoardSpot spot in m_Spots)
			spot.IceBlockSet(null);
		m_Spots.Clear();
		ZEventSystem.Raise(new IceBlockEvent(IceBlockEvent.eActions.destroyed));
		Puzzle.get.MatchThree_RequestFill();
		ZDestroy.Destroy(gameObject);
	}
}
