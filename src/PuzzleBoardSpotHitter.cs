using UnityEngine;

/// <summary>
/// On an effect that travels over the board: after m_Delay it hits the spot it is over, with the
/// destruction list of the special piece that played it.
/// </summary>
public class PuzzleBoardSpotHitter : MonoBehaviour
{
	public float m_Delay;

	PuzzlePieceMod.DestList m_DestList;
	float m_fHitTime = -1f;

	public void Activate(PuzzlePieceMod.DestList destList)
	{
		m_DestList = destList;
		if (destList != null)
			destList.hitByBoardEffect = true;
		m_fHitTime = Time.time + m_Delay;
	}

	void Update()
	{
		if (m_fHitTime < 0f || Time.time < m_fHitTime)
			return;
		m_fHitTime = -1f;
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null)
			return;
		Vector2 vLocal = puzzle.transform.InverseTransformPoint(transform.position);
		BoardSpot bs = puzzle.GetBoardSpot(vLocal);
		if (bs != null && !bs.offBoard)
			puzzle.HitBoardSpot(bs, new Puzzle.HitInfo(0, m_DestList, 0f, false, false, false, false, m_DestList != null ? m_DestList.scoreSetID : 0, true));
	}
}
