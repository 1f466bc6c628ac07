using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level goal during a round: its orders (subs), what is collected so far and which orders
/// are being worked on. Customer orders come one after another; board goals have one order.
/// </summary>
public class Collectible
{
	/// <summary>One order of the goal: so many of something.</summary>
	public class sub
	{
		public sub(Collectible owner, PuzzleLevel.CollectibleRequirement.SubRequirement req, int nRequired)
		{
			collectible = owner;
			subRequirement = req;
			required = nRequired;
		}

		public Collectible collectible { get; private set; }
		public PuzzleLevel.CollectibleRequirement.SubRequirement subRequirement { get; private set; }
		public int required { get; private set; }
		public int collected { get; private set; }
		public int left { get { return Mathf.Max(0, required - collected); } }
		public bool subComplete { get { return collected >= required; } }

		public int Add(int n)
		{
			int nTaken = Mathf.Min(n, left);
			collected += nTaken;
			return nTaken;
		}

		/// <summary>The pieces on the board that this order can still collect (droppers for eggs).</summary>
		public int CollectiblesVisibleOnBoard()
		{
			Puzzle puzzle = Puzzle.get;
			int n = 0;
			foreach (PuzzlePiece pp in puzzle.inViewPieces)
			{
				if (collectible.requirement.m_Type == PuzzleLevel.CollectibleRequirement.CTypes.Egg ? pp.IsDropper : Wants(pp))
					n++;
			}
			return n;
		}

		/// <summary>The piece counts for this order (a customer order of its piece set's types).</summary>
		public bool Wants(PuzzlePiece pp)
		{
			if (pp == null || subComplete || string.IsNullOrEmpty(subRequirement.m_PieceSetID))
				return false;
			foreach (GameObject go in subRequirement.prefabList)
			{
				if (go == pp.prefab)
					return true;
				PuzzlePiece ppPrefab = go.GetComponent<PuzzlePiece>();
				if (ppPrefab != null && ppPrefab.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none && ppPrefab.m_MatchingPieceType == pp.m_MatchingPieceType)
					return true;
			}
			return false;
		}
	}

	/// <summary>All goals of the round.</summary>
	public class Manager
	{
		public Manager(PuzzleLevel level)
		{
			collectibles = new List<Collectible>();
			foreach (PuzzleLevel.CollectibleRequirement req in level.m_Collectibles)
			{
				if (req.m_Type != PuzzleLevel.CollectibleRequirement.CTypes.None)
					collectibles.Add(new Collectible(req));
			}
			m_EventBank = new ZEventBank(
				ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
				ZEventBank.Listener<CakeEvent>(OnCakeEvent),
				ZEventBank.Listener<PathFollowerEvent>(OnPathFollowerEvent),
				ZEventBank.Listener<BoardSpotEvent>(OnBoardSpotEvent)
			);
		}

		public List<Collectible> collectibles { get; private set; }
		ZEventBank m_EventBank;

		public bool complete
		{
			get
			{
				foreach (Collectible c in collectibles)
					if (!c.completed)
						return false;
				return true;
			}
		}

		public int sumSubrequirements
		{
			get
			{
				int n = 0;
				foreach (Collectible c in collectibles)
					n += c.required;
				return n;
			}
		}

		/// <summary>Sets the board goals' counts from the board and opens the first orders.</summary>
		public void Start(Puzzle puzzle)
		{
			foreach (Collectible c in collectibles)
				c.Start(puzzle);
		}

		public void ClearListeners()
		{
			m_EventBank.RemoveAll();
		}

		public void Collect(PuzzleLevel.CollectibleRequirement.CTypes eType, int n = 1)
		{
			foreach (Collectible c in collectibles)
			{
				if (c.requirement.m_Type == eType && !c.completed)
				{
					c.Add(n);
					return;
				}
			}
		}

		/// <summary>A piece left the board; customer orders wanting it count it.</summary>
		public void OnPieceDestroyed(PuzzlePiece pp, BoardSpot bs)
		{
			foreach (Collectible c in collectibles)
			{
				if (!c.isCustomer || c.activeSubs == null)
					continue;
				foreach (sub s in c.activeSubs)
				{
					if (s.Wants(pp))
					{
						c.AddToSub(s, 1);
						return;
					}
				}
			}
		}

		/// <summary>The matching types the open customer orders want, or null with none.</summary>
		public List<PuzzlePiece.eMatchingPieceType> wantedPieceTypes
		{
			get
			{
				List<PuzzlePiece.eMatchingPieceType> l = null;
				foreach (Collectible c in collectibles)
				{
					if (!c.isCustomer || c.activeSubs == null)
						continue;
					foreach (sub s in c.activeSubs)
					{
						if (s.subComplete)
							continue;
						foreach (GameObject go in s.subRequirement.prefabList)
						{
							PuzzlePiece pp = go.GetComponent<PuzzlePiece>();
							if (pp == null)
								continue;
							l = l ?? new List<PuzzlePiece.eMatchingPieceType>();
							if (!l.Contains(pp.m_MatchingPieceType))
								l.Add(pp.m_MatchingPieceType);
						}
					}
				}
				return l;
			}
		}

		void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
		{
			foreach (Collectible c in collectibles)
				c.EndMove();
		}

		void OnCakeEvent(CakeEvent e)
		{
			if (e.action == CakeEvent.eActions.finish)
				Collect(PuzzleLevel.CollectibleRequirement.CTypes.Decorate);
		}

		/// <summary>A follower that walked its path to an exit counts for the path goal.</summary>
		void OnPathFollowerEvent(PathFollowerEvent e)
		{
			if (e.action == PathFollowerEvent.eActions.endWalk)
				Collect(PuzzleLevel.CollectibleRequirement.CTypes.BuildPath);
		}

		/// <summary>A climber that reached the top leaves the board and counts for the climber goal.</summary>
		void OnBoardSpotEvent(BoardSpotEvent e)
		{
			if (e.action == BoardSpotEvent.eAction.remove && e.prefab != null && e.prefab == Game.Get.levelSetPrefabs.getPrefab(CommonLevelSetRes.ePrefabTypes.Climber))
				Collect(PuzzleLevel.CollectibleRequirement.CTypes.Climber);
		}
	}

	public Collectible(PuzzleLevel.CollectibleRequirement req)
	{
		requirement = req;
		m_Orders = new List<List<sub>>();
		newFirstCustomer = true;
	}

	public PuzzleLevel.CollectibleRequirement requirement { get; private set; }
	public List<sub> activeSubs { get; private set; }
	public List<sub> nextSubs { get; private set; }
	public bool newFirstCustomer { get; set; }
	/// <summary>Moves the open orders went without progress.</summary>
	public int movesActive { get; private set; }
	public int collected { get; private set; }
	public int required { get; private set; }
	public int left { get { return Mathf.Max(0, required - collected); } }
	public bool completed { get { return required > 0 && collected >= required; } }
	public bool isCustomer { get { return requirement.m_Type == PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder; } }
	public bool isSousChef { get { return requirement.m_Type == PuzzleLevel.CollectibleRequirement.CTypes.SousChef; } }

	List<List<sub>> m_Orders;
	int m_nNextOrder;
	bool m_bProgressThisMove;

	void Start(Puzzle puzzle)
	{
		List<sub> all = new List<sub>();
		foreach (PuzzleLevel.CollectibleRequirement.SubRequirement sr in requirement.m_Requirements)
		{
			int nCount = sr.m_Count > 0 ? sr.m_Count : CountOnBoard(puzzle);
			all.Add(new sub(this, sr, nCount));
			required += nCount;
		}
		if (all.Count == 0)
		{
			int nCount = requirement.m_Required > 0 ? requirement.m_Required : CountOnBoard(puzzle);
			all.Add(new sub(this, new PuzzleLevel.CollectibleRequirement.SubRequirement(), nCount));
			required += nCount;
		}

		// Customers take their orders in turn; a board goal is one order.
		int nPer = isCustomer || isSousChef ? Mathf.Max(1, requirement.m_ActiveCount) : all.Count;
		for (int i = 0; i < all.Count; i += nPer)
			m_Orders.Add(all.GetRange(i, Mathf.Min(nPer, all.Count - i)));

		ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.enabled));
		m_nNextOrder = 0;
		nextSubs = NextOrder();
		if (nextSubs != null)
			ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.queued));
		Advance();
	}

	/// <summary>The board things this goal asks to clear, when the level gives no count.</summary>
	int CountOnBoard(Puzzle puzzle)
	{
		int n = 0;
		foreach (BoardSpot bs in puzzle.board)
		{
			if (bs.offBoard)
				continue;
			switch (requirement.m_Type)
			{
			case PuzzleLevel.CollectibleRequirement.CTypes.Jelly: n += bs.hasJelly ? 1 : 0; break;
			case PuzzleLevel.CollectibleRequirement.CTypes.Frosting: n += (!bs.frosted && !bs.steelBlocked) ? 1 : 0; break;
			}
		}
		PuzzleLevel level = puzzle.puzzleLevelData.puzzleLevel;
		if (requirement.m_Type == PuzzleLevel.CollectibleRequirement.CTypes.Decorate && level.m_Cakes != null)
			n = level.m_Cakes.Count;
		if (requirement.m_Type == PuzzleLevel.CollectibleRequirement.CTypes.BoardReveal && level.m_BoardReveals != null)
			n = level.m_BoardReveals.Count;
		return Mathf.Max(1, n);
	}

	List<sub> NextOrder()
	{
		return (m_nNextOrder < m_Orders.Count) ? m_Orders[m_nNextOrder++] : null;
	}

	/// <summary>The queued order opens and the one after it is queued.</summary>
	void Advance()
	{
		activeSubs = nextSubs ?? new List<sub>();
		nextSubs = NextOrder();
		movesActive = 0;
		if (nextSubs != null)
			ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.queued));
	}

	/// <summary>Counts n towards the first open orders.</summary>
	public void Add(int n)
	{
		if (activeSubs == null)
			return;
		foreach (sub s in activeSubs.ToArray())
		{
			if (n <= 0)
				break;
			if (s.subComplete)
				continue;
			int nTaken = AddToSub(s, n);
			n -= nTaken;
		}
	}

	public int AddToSub(sub s, int n)
	{
		int nTaken = s.Add(n);
		if (nTaken <= 0)
			return 0;
		collected += nTaken;
		m_bProgressThisMove = true;
		movesActive = 0;
		ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.progress));
		if (s.subComplete)
		{
			ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.subCompleted));
			if (activeSubs.TrueForAll(x => x.subComplete))
			{
				ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.activeSubsCompleted));
				Advance();
			}
		}
		return nTaken;
	}

	void EndMove()
	{
		if (!m_bProgressThisMove && !completed)
		{
			movesActive++;
			ZEventSystem.Raise(new CollectibleUpdateEvent(this, CollectibleUpdateEvent.eAction.moveNoProgress));
		}
		m_bProgressThisMove = false;
	}
}
