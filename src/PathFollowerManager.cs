using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Owns all followers and exits and the spots on or next to their best paths.
/// </summary>
public class PathFollowerManager {
	public List<PathFollower> followers;
	public List<PathExit> exits;
	public HashSet<BoardSpot> spotsAlongOptimalPaths;
	public HashSet<BoardSpot> spotsNearOptimalPaths;
	private int m_nNextFollower;
	private int m_nNextExit;
	private List<BoardSpot> m_tempPath;

	// don't spawn until you've started.
	public bool m_Started = false;

	// Don't spawn new pathfollowers during attack
	public bool allowPathAdd = true; // delayed path followers

	private ZEventBank m_EventBank;	
	// The below members are used to query pre-calcuated Paths
	private ObjectiveBuildPathRes m_pBuildPathRes;

	public PathFollowerManager()
	{
		m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[]
		{
			ZEventBank.Listener<PuzzlePresentationEvent>( OnPuzzlePresentationEvent )
		} );
		
		m_pBuildPathRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.BuildPath.ToString()) as ObjectiveBuildPathRes;

	}
	public void ClearListeners()
	{
		m_EventBank.RemoveAll();
	}

	public ObjectiveBuildPathRes GetBuildPathRes()
	{
		return m_pBuildPathRes;
	}

	void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
	{
		switch(e.type)
		{
		case PuzzlePresentationEvent.types.IntroComplete:
			// Exits are added before followers, since follower facing is taken from exits[0].
			m_Started = true;
			// pre-build the first of each type
			AddNextExits(Puzzle.get.puzzleLevelData.puzzleLevel.m_PathFollowerData);
			AddNextFollowers(Puzzle.get.puzzleLevelData.puzzleLevel.m_PathFollowerData, false);
			
			ZEventSystem.Raise( new PuzzleViewEvent( PuzzleViewEvent.actions.process ) );
			break;

		default:
			break;
		}
	}

	public List<PathFollower> BuildAll( PuzzleLevel.PathFollowerData data )
	{
		m_tempPath = new List<BoardSpot>( 96 );

		var introSpots = data.m_IntroSpots;

		spotsAlongOptimalPaths = new HashSet<BoardSpot>();
		spotsNearOptimalPaths = new HashSet<BoardSpot>();

		followers = new List<PathFollower>();
		exits = new List<PathExit>();

		// With no intro spots the collections are still created empty, so callers can iterate
		// them.
		if( introSpots == null || introSpots.Count == 0 ) {
			return followers;
		}

		m_nNextFollower = 0;
		m_nNextExit = 0;

		RebuildOptimalPathSpots ();

		return followers;
	}

	public List<PathExit> GetExits()
	{
		return exits; 
	}

	public PathExit GetExit(CRPair cr)
	{
		for(var i = 0; i < exits.Count; ++i)
		{
			if(exits[i].coords == cr)
				return exits[i];
		}
		return null;
	}

	public int AddNextExits(PuzzleLevel.PathFollowerData data)
	{
		var exitSpots = data.m_ExitSpots;
		
		if(exitSpots == null)
			return 0;
		
		int nAdded = 0;
		// Adds exits in data order; a chain with m_CombineWithNext set is added together, stopping
		// after the first spot without it.
		while( m_nNextExit < exitSpots.Count ) {
			var exitSpot = exitSpots[ m_nNextExit ];
			CRPair bs = new CRPair(exitSpot.m_ExitCoords);

			// prebuild this exit
			GetExit(bs);
			BuildExit( bs );
		
			nAdded++;
			m_nNextExit++;
			
			if( exitSpot.m_CombineWithNext == false ) {
				break;
			}
		}
		
		return nAdded;
	}

	public int AddNextFollowers(PuzzleLevel.PathFollowerData data, bool bPlayIntro)
	{
		// look for the next followers, based on the data
		var introSpots = data.m_IntroSpots;

		if(introSpots == null)
			return 0;

		int nAdded = 0;
		while( m_nNextFollower < introSpots.Count ) {
			var introSpot = introSpots[ m_nNextFollower ];
			
			CRPair bs = new CRPair(introSpot.m_Coords);

			PathFollower follower = Build( bs, introSpot.m_Character );

			// build it yo.
			CRPair direction = bs - (exits.Count <= 0? new CRPair(0,0) : exits[0].coords);

			// this plays the climber animation (IntroTransition) when *addtoboard was called (later on, after a patron is disqualified we'll call this again)
			follower.AddToBoard( bPlayIntro, direction );

			nAdded++;
			m_nNextFollower++;
			
			if( introSpot.m_CombineWithNext == false ) {
				break;
			}
		}
		
		return nAdded;
	}

	public PathFollower Build( CRPair crBottom, CharacterType character )
	{
		GameObject pfPrefab = GetBuildPathRes().GetPathFollowerPrefab();
		var instance = Prefabber.Build( pfPrefab, Puzzle.get.transform );

		if(character != CharacterType.Default)
		{
			FriendBuilder friend = instance.GetComponentInChildren<FriendBuilder>();
			friend.m_CutsceneCharacterType = character;
			friend.m_HeadAccessory = HeadBase.eHeadAccesories.cutscene_character;
		}


		var pathFollower = instance.GetComponent<PathFollower>();

		pathFollower.Setup(crBottom, pfPrefab);

		followers.Add(pathFollower);

		// add path entrance
		GameObject peEntrancePrefab = GetBuildPathRes().GetPathEntrancePrefab();
		var pathEntrance = Prefabber.Build( peEntrancePrefab, Puzzle.get.transform );

		PathExit exit = pathEntrance.GetComponent<PathExit>();
		exit.Setup(pfPrefab, crBottom);

		// Entrance is placed on the bottom spot, offset by the prefab's own local position.
		Vector3 vPos = Puzzle.get.GetBoardSpot(crBottom).localPosition; // Can't be top because the displaced data might cause the bottom and top to exchange, CRPair dimintishes...
		vPos += peEntrancePrefab.transform.localPosition;
		pathEntrance.transform.localPosition = vPos;
		pathFollower.pathEntrance = pathEntrance;

		// create entrance effect
		PieceEffect effect = GetBuildPathRes().m_CreateEntryEffect;
		if(effect != null)
			effect.PlayGameObjectEffect(pathFollower.pathEntrance, Color.white, null, null, null);

		return pathFollower;
	}

	public PathExit BuildExit( CRPair crBottom )
	{	
		GameObject pExitPrefab = GetBuildPathRes().GetPathExitPrefab();

		var exitInstance = Prefabber.Build( pExitPrefab, Puzzle.get.transform );
		PathExit exit = exitInstance.GetComponent<PathExit>();
		exits.Add( exit );

		exit.Setup( pExitPrefab, crBottom );

		// add this exit destination to every spot in the puzzle
		BoardSpot bsExit = Puzzle.get.GetBoardSpot(crBottom);
		for(int i=0; i<Puzzle.get.board.Count; ++i)
		{
			BoardSpot bs = Puzzle.get.board[i];
			if(bs == null || bs.offBoard)
				continue;

			// if we haven't noted the cost between this exit and this spot
			if(!bs.pathDistanceToOtherSpots.ContainsKey(bsExit))
			{
				int nCost = Puzzle.get.CalcPath(bs.coordinates, crBottom, m_tempPath);
				
				// only add valid paths.
				if(nCost <= 0)
				{
					// Stored as spot count minus one, i.e. steps: a 4-spot path gives 3.
					bs.pathDistanceToOtherSpots.Add(bsExit, m_tempPath.Count - 1);
				}
			}
		}
		return exit;
	}

	public void RebuildOptimalPathSpots()
	{
		spotsAlongOptimalPaths.Clear();
		spotsNearOptimalPaths.Clear();

		// for every pathfollower, store the best exit
		for(int i=0; i<followers.Count; ++i)
		{
			PathFollower pf = followers[i];

			// find 'best' exit for this path
			BoardSpot bsStart = AIUtils.Last<BoardSpot>(pf.bestPath);
			BoardSpot bsEnd = AIUtils.Last<BoardSpot>(pf.bestReversePath);
			PathExit exit = pf.exit;
			if( bsStart != null && exit != null)
			{
				// if this path doesn't depend on breaking through anything but the foil
				// (blocked, but otherwise path filled), use it exactly.
				int nPathResult = Puzzle.get.CalcPath(bsStart.coordinates, bsEnd.coordinates, m_tempPath, PathNotBlocked);
				if(nPathResult <= 0)
				{
					AddSpotsToOptimalPath(m_tempPath);
				}
				else
				{
					// if this path depends on breaking something (a shell or something else), treat it as if it's optimal
					nPathResult = Puzzle.get.CalcPath(bsStart.coordinates, bsEnd.coordinates, m_tempPath);
					if(nPathResult <= 0)
					{
						AddSpotsToOptimalPath(m_tempPath);
					}
				}
			}
		} // for each follower
	}

	void AddSpotsToOptimalPath(List<BoardSpot> pPath)
	{
		for(int j=0; j<pPath.Count; ++j)
		{
			var bs = pPath[j];
			spotsAlongOptimalPaths.Add(bs);
			// Neighbours from CRPair.m_Relatives that are on the board are collected; path spots
			// may appear in both sets.
			for(int k=0; k<CRPair.m_Relatives.Count; ++k)
			{
				BoardSpot bsNear = Puzzle.get.GetBoardSpot(bs.coordinates + CRPair.m_Relatives[k]);
				if(bsNear != null && !bsNear.offBoard)
				{
					spotsNearOptimalPaths.Add(bsNear);
				}
			}
		}
	}

	// returns whether the path from bsFrom to bsTo is not blocked
	private static bool PathNotBlocked(BoardSpot bsFrom, BoardSpot bsTo)
	{
		// Unblocked spots pass, and blocked ones pass only if already pathed or custom filled.
		return (
			!bsTo.offBoard && !bsTo.isScrollClipped 
			&& (!bsTo.blocked || bsTo.hasPath|| bsTo.isCustomFilled)
		);
	}

}
