/*
 * Gathers score from matched puzzle pieces into pending buckets keyed by ID, then flushes each
 * bucket as one score pop and one score adjustment. Monitor 0 is created in Awake, is never
 * removed and is reset after each flush. getID hands out temporary monitors that flushScore
 * removes. Callers queue score with scorePiece, scorePieces, scoreSpots or addScore, then call
 * flushScore once to publish it. Pops still showing are destroyed when a game-state-ending event
 * arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleScoreHandler : MonoBehaviour
{
	/// <summary>
	/// Counts live instances: the private constructor adds one, and the finalizer subtracts one
	/// when the garbage collector reclaims the object.
	/// </summary>
	public static int ms_nInstanceCount = 0;

	public Transform m_ScorePopParent = null;
	UIScorePop.Pool m_UIScorePopPool = null;
	public UIScorePop m_ScorePopPrefab = null;

	public class ScoreMonitor 
	{
		public int pendingScore = 0;
		public List<Vector3> pendingPieces = new List<Vector3>();
		public Vector3? positionOverride = null;
	};
	Dictionary<int, ScoreMonitor> m_scoreMonitors = new Dictionary<int, ScoreMonitor>();

	// ID 0 is the default main score monitor, so handed-out IDs start at 1
	int nextID = 1;
	
	private ZEventBank m_EventBank = null;

	void Awake()
	{
		if(Puzzle.get != null)
		{
			// The pop pool is built only when a puzzle exists at wake time. Piece spacing from
			// that puzzle is passed to the pool.
			m_UIScorePopPool = new UIScorePop.Pool(m_ScorePopPrefab, m_ScorePopParent, Puzzle.get.m_PieceSpacing);
		}

		// Registers the main monitor under ID 0, so calls that use the default ID work without
		// calling getID.
		m_scoreMonitors.Add(0, new ScoreMonitor());
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank( ZEventBank.Listener<GameStateEndingEvent>(OnGameStateEndingEvent)
									);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnGameStateEndingEvent( GameStateEndingEvent e )
	{
		if(m_UIScorePopPool != null)
		{
			m_UIScorePopPool.DestroyAll();
		}
	}

	~PuzzleScoreHandler()
	{
		ms_nInstanceCount--;
	}

	private PuzzleScoreHandler()
	{
		ms_nInstanceCount++;
	}
	public int getID()
	{
		// Registers an empty monitor before returning its ID, so each ID is unique and IDs rise:
		// the first call returns 1, the next returns 2.
		m_scoreMonitors.Add(nextID, new ScoreMonitor());
		return nextID++;
	}

	public void checkNoPending()
	{
	}

	public void setPopPosition(int ID, Vector3 pos)
	{
		if(!m_scoreMonitors.ContainsKey(ID))
			return;
		m_scoreMonitors[ID].positionOverride = pos;
	}

	public void scorePiece(PuzzlePiece pp, int ID = 0)
	{
		if(!m_scoreMonitors.ContainsKey(ID))
			return;
		// scoreCounted stops a piece from scoring twice, even when a second call targets a
		// different monitor.
		if(!pp.scoreCounted)
		{
			// Worked example: base 10 with splash bonus 2 gives 10 * 3 = 30. That is multiplied by
			// the customer order multiplier when the piece type is a current collectible, then
			// doubled on a multiply spot, so 30 becomes 60 if only the spot applies.
			int add = ScoreRes.Get.GetBaseScore(pp) * (1 + pp.splashBonus);
			if(Puzzle.get.currentCollectiblePieceMatchTypes != null && Puzzle.get.currentCollectiblePieceMatchTypes.Contains(pp.m_MatchingPieceType))
			{
				add *= ScoreRes.Get.m_CustomerOrderMultiplier;
			}
			if(pp.boardSpot != null && pp.boardSpot.multiplyPiece)
			{
				add *= 2;
			}
			m_scoreMonitors[ID].pendingScore += add;
			// Piece positions are kept so that flushScore can place the pop at their average.
			m_scoreMonitors[ID].pendingPieces.Add(pp.transform.position);
			pp.scoreCounted = true;
		}
	}
	public void addScore(int score, int ID = 0, Vector3? pos = null)
	{
		if(!m_scoreMonitors.ContainsKey(ID))
			return;
		m_scoreMonitors[ID].pendingScore += score;
		// Without a position the score still counts, but it does not move the pop.
		if(pos.HasValue)
		{
			m_scoreMonitors[ID].pendingPieces.Add(pos.Value);
		}
	}
	public void scorePieces(List<PuzzlePiece> pieces, int ID = 0)
	{
		foreach(var pp in pieces)
		{
			scorePiece(pp, ID);
		}
	}
	public void scoreSpots(List<BoardSpot> spots, int ID = 0)
	{
		foreach(var it in spots)
		{
			if(it.puzzlePiece != null)
			{
				scorePiece(it.puzzlePiece, ID);
			}
		}
	}

	public void flushScore(int ID = 0, Vector3? positionOverride = null)
	{
		if(!m_scoreMonitors.ContainsKey(ID))
			return;
		// An empty bucket publishes nothing. A temporary monitor is dropped anyway, so its ID
		// stops accepting score.
		if(m_scoreMonitors[ID].pendingScore == 0)
		{
			if(ID != 0) // zero is the main score monitor, you can't remove it
				m_scoreMonitors.Remove(ID);
			return;
		}

		bool positionValid = false;
		Vector3 pos = Vector3.zero;
		// The pop position is taken from the first source available: the argument, then the
		// monitor's stored override, then the average of the pending positions. For example,
		// pieces at (0,0,0) and (2,4,0) put the pop at (1,2,0). If no source exists, no pop is
		// shown, but the score is still applied.
		if(positionOverride.HasValue)
		{
			pos = positionOverride.Value;
			positionValid = true;
		}
		else if(m_scoreMonitors[ID].positionOverride != null)
		{
			pos = m_scoreMonitors[ID].positionOverride.Value;
			positionValid = true;
		}
		else if(m_scoreMonitors[ID].pendingPieces.Count > 0 && !positionOverride.HasValue && m_scoreMonitors[ID].positionOverride == null)
		{
			foreach(var pos2 in m_scoreMonitors[ID].pendingPieces)
			{
				pos += pos2;
			}
			pos /= m_scoreMonitors[ID].pendingPieces.Count;
			positionValid = true;
		}

		if(positionValid)
			m_UIScorePopPool.Set(pos, m_scoreMonitors[ID].pendingScore);

		Puzzle.get.progressEvent.AdjustScore(m_scoreMonitors[ID].pendingScore);
		if(Puzzle.get.moveCompleteEvent != null)
		{
			Puzzle.get.moveCompleteEvent.AddScore(m_scoreMonitors[ID].pendingScore);
		}
		// After a flush, later calls with a temporary ID are ignored. Monitor 0 is reset instead
		// of removed, and its stored position override stays in place.
		if(ID != 0)
			m_scoreMonitors.Remove(ID);
		else
		{
			m_scoreMonitors[0].pendingScore = 0;
			m_scoreMonitors[0].pendingPieces.Clear();
		}
	}
}
