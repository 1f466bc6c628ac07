/*
 * Moves a board character from its entrance cell to the cheapest reachable exit. UpdatePath scores
 * every exit the manager knows, keeps the lowest-cost and then shortest route in m_path, and
 * latches hasPathToExit once a route costs zero or less. MoveToExit runs crMoveToExit, which
 * pauses the fill, highlights and unwraps the route, walks it spot by spot, then hands the
 * character off as a customer. The intro animation or AddToBoard clears the cells the follower
 * occupies. Setup must run first because the board lookups here start from m_crTop and m_crBottom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PathFollower : MonoBehaviour
{
	public float m_PathHightlightDuration = 3.0f;
	private Transform m_attach = null;
	private Vector3 m_vOffsetFromBottom;
	public FriendBuilder m_friend;
	public CRPair m_crTop
	{
		get;
		private set;
	}
	public CRPair m_crBottom
	{
		get;
		private set;
	}
	public GameObject m_WalkFX;
	private GameObject m_HighlightBorder;
	/// <summary>
	/// Scratch lists refilled for each exit tried in UpdatePath; only the winning exit's routes are
	/// copied into m_path and m_pathReverse.
	/// </summary>
	private List<BoardSpot> m_testPath;
	private List<BoardSpot> m_testPathReverse;
	private List<BoardSpot> m_path;
	private List<BoardSpot> m_pathReverse;
	/// <summary>
	/// Copy of m_path from the previous UpdatePath, used only to decide pathDirty.
	/// </summary>
	private List<BoardSpot> m_prevPath;
	/// <summary>
	/// Handle of the running crHighlightPath, so a new highlight or the walk can stop it first.
	/// </summary>
	private Coroutine m_coroutineHighlightPath = null;

	public BoardSpot boardSpot
	{
		get;
		set;
	}
	
	public bool playingIntro
	{
		get;
		set;
	}
	
	public bool hasPathToExit
	{
		get;
		set;
	}
	
	public bool isExiting
	{
		get;
		set;
	}
	
	public bool isMovingToExit
	{
		get;
		set;
	}

	public bool arrivedAtExit
	{
		get;
		set;
	}


	public BoardSpot exitBoardSpot
	{
		get;
		set;
	}
	
	public PathExit exit
	{
		get;
		set;
	}

	public bool shouldMoveToExit
	{
		get 
		{ 
			// True only after a complete route was found and before the walk has started or
			// finished.
			return hasPathToExit && !isMovingToExit && !arrivedAtExit;
		}
	}

	public List<BoardSpot> bestPath
	{
		get 
		{ 
			return m_path; 
		}
	}

	public List<BoardSpot> bestReversePath
	{
		get 
		{ 
			return m_pathReverse; 
		}
	}

	public bool pathDirty
	{
		get;
		private set;
	}

	public GameObject pathEntrance
	{
		get;
		set;
	}

	// just cache these for now.
	private Animator m_AnimatorCache;
	private Animator m_FollowerAnimator
	{
		get { return m_AnimatorCache; }
	}
	private ZEventBank m_EventBank;

	private void Awake()
	{
		m_path = new List<BoardSpot>( 96 );
		m_pathReverse = new List<BoardSpot>( 96 );
		m_prevPath = new List<BoardSpot>( 96 );
		m_testPath = new List<BoardSpot>( 96 );
		m_testPathReverse = new List<BoardSpot>(96);

		// The border is parented to the puzzle rather than to this follower, so OnDestroy destroys
		// it explicitly.
		var pHighlightBorder = Puzzle.get.followerManager.GetBuildPathRes().GetHighlightBorderPrefab();
		m_HighlightBorder = Prefabber.Build(pHighlightBorder, null, false, false);
		m_HighlightBorder.transform.parent = Puzzle.get.transform;
	}

	private void Start()
	{
		m_AnimatorCache = GetComponentInChildren<Animator>();
		// With no Animator yet, the FriendBuilder builds the character model and the Animator is
		// looked up again.
		if( m_AnimatorCache == null )
		{	
			FriendBuilder builder = GetComponentInChildren<FriendBuilder>();
			builder.BuildFriend(null);
			m_AnimatorCache = GetComponentInChildren<Animator>();
		}
	}

	void OnEnable()
	{
		// The AnimatorEvent listener exists only while enabled; OnDisable removes it.
		m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[]
		{
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent)
		} );
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void OnDestroy()
	{
		ZDestroy.Destroy(m_HighlightBorder);
		m_HighlightBorder = null;
	}

	public void UpdatePath()
	{
		// Once a complete route is found, the result is kept and never recalculated.
		if(hasPathToExit) {
			return ;
		}

		// find the best path
		int nBestCount = 100000;
		int nBestCost = 100000;

		m_testPathReverse.Clear();
		m_testPath.Clear();
		bool bCompletePath = false;
		for( int i=0; i<Puzzle.get.followerManager.exits.Count; ++i )
		{
			var pExit = Puzzle.get.followerManager.exits[i];

			int nCost = Puzzle.get.CalcPath(m_crBottom, pExit.coords, m_testPath, CanPath, CalcCostToTarget);
			// The reverse route is calculated for every exit but kept only when that exit wins.
			Puzzle.get.CalcPath(pExit.coords, m_crBottom, m_testPathReverse, CanPath, CalcCostToTarget);
			
			// if this exit is more costly than another, just ignore it.
			if(nCost > nBestCost) {
				continue;
			}
			
			// if this exit is less costly than the rest, start over
			if( nCost < nBestCost ) {
				nBestCount = 100000;
				nBestCost = nCost;
			}
			
			// if this exit makes a shorter path, update our best
			if( m_testPath.Count >= nBestCount ) {
				continue;
			}

			// save the best * reverse * path
			nBestCount = m_testPath.Count;
			m_path.Clear();
			// m_path holds m_testPath in reverse order; crMoveToExit walks it from index 0 and
			// treats its last entry as the exit spot.
			for( int j=m_testPath.Count-1;j>=0; j-- )
			{
				m_path.Add( m_testPath[j] );
			}

			exit = pExit;
		
			m_pathReverse.Clear();
			
			for( int j=m_testPathReverse.Count-1;j>=0; j-- )
			{
				m_pathReverse.Add( m_testPathReverse[j] );
			}

			
			// A cost of zero or less counts as complete, the same threshold the manager uses when
			// caching exit distances.
			if(nCost <= 0) {
				bCompletePath = true;
			}

		}

		pathDirty = false;
		// pathDirty is true when the route's length or any of its spots differs from the last
		// call.
		if( m_prevPath.Count == m_path.Count )
		{
			for( int i=0; i<m_path.Count; ++i )
			{
				if( m_path[i] != m_prevPath[i] )
				{
					pathDirty = true;
					break;
				}
			}
		}
		else
		{
			pathDirty = true;
		}

		m_prevPath.Clear();
		for( int i=0; i<m_path.Count; ++i )
		{
			m_prevPath.Add( m_path[i] );
		}

		if(bCompletePath) {
			hasPathToExit = true;
		}
	}

	void OnAnimatorEvent( AnimatorEvent e )
	{
		// m_attach is refreshed from the current actor on every event, so a rebuilt character is
		// still matched.
		if( m_friend != null && m_friend.actor != null)
		{
			m_attach = m_friend.actor.transform;
		}
		// if the character in our animator sends out an event, this method will be called
		if( m_attach != null && e.gameObject == m_attach.gameObject )
		{
			// if i recognize this event, do something special.
			if( e.animatorEvent == "ClimberIntroDone" )
			{
				playingIntro = false;
			}
			else if( e.animatorEvent == "IntroBreakPieces" )
			{
				// A zero hit with no flags set, used to break the pieces under the follower's two
				// cells.
				Puzzle.HitInfo hitInfo = new Puzzle.HitInfo
				(
					0, null, 0.0f, false /* bWasSwap*/, false /*bSpecialPieceHit*/, false, false
				);
				
				BoardSpot bsTop = Puzzle.get.GetBoardSpot( m_crTop );
				BoardSpot bsBottom = Puzzle.get.GetBoardSpot( m_crBottom );
				
				Puzzle.get.HitBoardSpot( bsTop, hitInfo );
				Puzzle.get.HitBoardSpot( bsBottom, hitInfo );
				Puzzle.get.m_ScoreHandler.flushScore(0);
				UpdateBoardCells( m_crTop, m_crBottom );
			}
		}
	}

	public void RemoveFromBoard()
	{
		BoardSpot bsTop = Puzzle.get.GetBoardSpot( m_crTop );
		BoardSpot bsBottom = Puzzle.get.GetBoardSpot( m_crBottom );

		PathExit exit = pathEntrance.GetComponent<PathExit>();
		exit.Destroy();
	}
	/// <summary>
	/// Pieces with HasSPL are displaced by coroutine with the follower's two spots excluded; all
	/// others die. Blockers are cleared in every affected cell either way.
	/// </summary>
	private void AddToBoard()
	{
		BoardSpot bsTop = Puzzle.get.GetBoardSpot( m_crTop );
		BoardSpot bsBottom = Puzzle.get.GetBoardSpot( m_crBottom );
		List<BoardSpot> excluded = new List<BoardSpot>(){bsTop,bsBottom}; 

		// assume that the regular top/bottom cells are static.
		List<BoardCell> listAffected = Puzzle.get.GetBoardCells( m_crTop, m_crBottom );
				
		for( int i=0; i<listAffected.Count; ++i )
		{
			BoardSpot pSpot = listAffected[i].boardSpot;

			PuzzlePiece pPiece = pSpot.puzzlePiece;
			if( pPiece != null )
			{
				if(pPiece.HasSPL)
					StartCoroutine( PuzzlePiece.crDisplacePiece(pPiece, excluded) );
				else
					pPiece.Die();
			}
			pSpot.ClearBlockers();
		}
	}

	private void UpdateBoardCells( CRPair crTop, CRPair crBottom )
	{
		// get the board spot we're currently inhabiting.
		if( Puzzle.get != null )
		{
			// Both callers in this class pass the current m_crTop and m_crBottom, so the
			// reassignment keeps the same values.
			boardSpot = Puzzle.get.GetBoardSpot( m_crTop );
			// set the top/bottom properly (they may have moved)
			m_crTop = crTop;
			m_crBottom = crBottom;
			
			AddToBoard();
		}
	}

	/// <summary>
	/// Execute the move to the goal exit
	/// </summary>
	public void MoveToExit()
	{
		StartCoroutine( crMoveToExit() );
	}

	private void UnwrapAndHitPiece(BoardSpot spotAhead, Puzzle.HitInfo hitInfo, List<BoardSpot> excludedSpots)
	{
		if(spotAhead.puzzlePiece != null  && spotAhead.puzzlePiece.HasSPL)
			StartCoroutine(PuzzlePiece.crDisplacePiece(spotAhead.puzzlePiece, excludedSpots ));
		else
			Puzzle.get.HitBoardSpot( spotAhead, hitInfo );
	}

	IEnumerator crUnwrapPath()
	{
		float fBetweenTime = Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_BetweenUnwrapsTime;

		Puzzle.HitInfo hitInfo = new Puzzle.HitInfo
		(
			0, null, 0.0f, false /* bWasSwap*/, false /*bSpecialPieceHit*/, false, false
		);
			
		// Starts at index 1, skipping the spot the follower stands on; each hit passes the
		// unwalked tail as excluded spots. Example: with 5 spots, at i = 2 the excluded range is
		// spots 2, 3 and 4.
		for( int i=1; i<m_path.Count; ++i )
		{	
			UnwrapAndHitPiece( m_path[i], hitInfo, m_path.GetRange(i, m_path.Count-i) );
			yield return new WaitForSeconds(fBetweenTime);
		}
	}

	IEnumerator crMoveToExit()
	{
		// pause the fill
		Guid fpID = Puzzle.get.SetFillPuaseAll();

		isMovingToExit = true;
		Puzzle.get.destructionRound += 1;

		int nAhead = Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_UnwrapSpacesAhead;
		float fWalkTimePerBoardSpot = Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_WalkTimePerBoardSpot;
		float fBetweenTime = Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_BetweenUnwrapsTime;
		float fHighlighttime = Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_TimeBetweenHighlights;

		if(m_coroutineHighlightPath != null)
			StopCoroutine(m_coroutineHighlightPath);

		// highlight the movement path
		for( int i=1; i<m_path.Count; ++i )
		{	
			// The loop starts at 1, so the border is set up with 2, 3, and so on up to
			// m_path.Count spots.
			RefreshHighlightToPathBorder(i+1);
			yield return new WaitForSeconds(fHighlighttime);
		}

		// unwrap everyone on the path as well.
		StartCoroutine( crUnwrapPath() );
		// Gives the unwrap coroutine a head start of nAhead spots before walking begins. Example:
		// nAhead 3 with 0.2 s between unwraps waits 0.6 s.
		yield return new WaitForSeconds( nAhead * fBetweenTime );

		ZEventSystem.Raise(new PathFollowerEvent(PathFollowerEvent.eActions.beginWalk));

		PlayBeginWalkAnimation();

		for( int i=1; i<m_path.Count; ++i )
		{
			// hit this current spot -> make sure it has cleared
			BoardSpot bsAhead = m_path[i-1];
			
			BoardSpot bs = m_path[i];
						
			// Only the sign of the horizontal step matters; a purely vertical step leaves the aim
			// unchanged.
			SetCharacterAim( bs.localPosition - bsAhead.localPosition );
			
			// lerp
			Vector3 vStart = bsAhead.localPosition;
			
			float fStartTime = Time.time;
			
			while( true )
			{
				yield return null;
				
				// Each step lasts fWalkTimePerBoardSpot seconds; the loop exits at ratio 1 without
				// placing the follower exactly, and the final snap comes after the last step.
				float fRatio = ( Time.time - fStartTime ) / fWalkTimePerBoardSpot;
				if( fRatio >= 1.0f ) {
					break;
				}

				// m_vOffsetFromBottom shifts the lerp between path spots by the top-minus-bottom
				// offset from Setup. The sine term adds a forward hop that peaks at fRatio 0.5
				// with a height equal to fWalkTimePerBoardSpot.
				transform.localPosition = m_vOffsetFromBottom + Vector3.Lerp( vStart, bs.localPosition, fRatio ) + Vector3.forward * Mathf.Sin(fRatio * Mathf.PI) * fWalkTimePerBoardSpot;
			}
		}
	
		Puzzle.get.m_ScoreHandler.addScore(ScoreRes.Get.m_PathFinished, 0);
		Puzzle.get.m_ScoreHandler.flushScore(0, transform.position);
		BoardSpot bsEnd = m_path[m_path.Count-1];
		transform.localPosition = m_vOffsetFromBottom + bsEnd.localPosition;
		arrivedAtExit = true;
		exitBoardSpot = bsEnd;

		// resume the fill
		Puzzle.get.StopFillPause(fpID);

		ZEventSystem.Raise(new PathFollowerEvent(PathFollowerEvent.eActions.endWalk));

		PlayEndWalkAnimation();
		isExiting = true;
		isMovingToExit = false;
		
		// remove this path from future spawns
		GameObject prefab = Puzzle.get.followerManager.GetBuildPathRes().GetPathFollowerPrefab();
		// Tells listeners to remove this exit spot as a spawn location for the follower prefab.
		ZEventSystem.Raise(new BoardSpotEvent(bsEnd, prefab, BoardSpotEvent.eAction.remove));
		
		yield return new WaitForSeconds( Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_WaitToSendCustomerTime );
		SendPathFollowerInAsCustomer();

		// destroy the model used to exit the board.
		ZEventSystem.Raise( new PathFollowerEvent( PathFollowerEvent.eActions.destroyed ) );

		// now wait for the piece to be displaced below us.
		while( PuzzlePiece.m_DisplacingPieces > 0 )
		{
			yield return null;
		}

		yield return new WaitForSeconds( Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_WaitForCustomerTime );

		isExiting = false;
	}

	void SendPathFollowerInAsCustomer()
	{
		// insert the customer into the puzzle
		ActorManager actorManager = Puzzle.get.GetComponent<ActorManager>();
		if(actorManager != null)
		{
			actorManager.SendCustomer(m_friend.actor.gameObject);
		}
	}

	void PlayBeginWalkAnimation()
	{
		if( m_FollowerAnimator != null )
		{
			m_FollowerAnimator.SetBool("walk", true);
		}
		
		if( m_WalkFX ) {
			m_WalkFX.SetActive(true);
		}
	}
	void PlayEndWalkAnimation()
	{
		if( m_FollowerAnimator != null )
		{
			m_FollowerAnimator.SetBool("walk", false);
		}
		
		if( m_WalkFX ) {
			m_WalkFX.SetActive(false);
		}

		// convert the frogs back!
		exit.TriggerExitOpen();
	}

	void PlayReactPositiveAnimation()
	{
		if( m_FollowerAnimator != null )
		{
			m_FollowerAnimator.SetTrigger("ReactPositive");
		}
	}

	void SetCharacterAim( Vector3 vAim )
	{
		if( m_FollowerAnimator != null)
		{
			// Positive x triggers "AimLeft" and negative x triggers "AimRight"; zero sends no
			// trigger.
			if( vAim.x > 0.0f )
			{
				m_FollowerAnimator.SetTrigger("AimLeft");
			}
			else if( vAim.x < 0.0f )
			{
				m_FollowerAnimator.SetTrigger("AimRight");
			}
		}
	}

	public void HightlightPath()
	{
		if(m_coroutineHighlightPath != null)
			StopCoroutine(m_coroutineHighlightPath);

		m_coroutineHighlightPath = StartCoroutine(crHighlightPath());
	}
	
	IEnumerator crHighlightPath()
	{
		// highlight the movement path
		for( int i=0; i<m_path.Count; ++i )
		{	
			// nMax runs from 1 to m_path.Count here, adding one spot per step.
			RefreshHighlightToPathBorder(i+1);

			yield return new WaitForSeconds(Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_TimeBetweenHighlights);
		}

		//animate
		PlayReactPositiveAnimation();
		yield return new WaitForSeconds(m_PathHightlightDuration);

		// unhiglight
		for( int i=0; i<m_path.Count; ++i )
		{	
			// This second pass repeats the same 1 to m_path.Count sequence after
			// m_PathHightlightDuration.
			RefreshHighlightToPathBorder(i+1);

			yield return new WaitForSeconds(Puzzle.get.puzzleLevelGameRes.m_PathSettings.m_TimeBetweenHighlights);
		}

		m_coroutineHighlightPath = null;
	}

	void RefreshHighlightToPathBorder(int nMax)
	{
		GameObject kBorder = m_HighlightBorder;
		kBorder.transform.parent = Puzzle.get.transform;
		if( kBorder )
		{
			Color clrHighlight = Color.white;
			
			PuzzleMatchBorder pMatchBorder = kBorder.GetComponent<PuzzleMatchBorder>();
			
			pMatchBorder.Setup( Puzzle.get, m_path, nMax, clrHighlight, false, false );
		}
	}
	/// <summary>
	/// The top cell is directly above crBottom. The follower is placed at the top spot plus the
	/// prefab's local offset, and m_vOffsetFromBottom records top minus bottom for use while
	/// walking.
	/// </summary>
	public void Setup( CRPair crBottom, GameObject pf )
	{
		m_crBottom = new CRPair(crBottom);
		m_crTop = m_crBottom + CRPair.up;
		BoardSpot bsBottom = Puzzle.get.GetBoardSpot(m_crBottom);
		BoardSpot bsTop = Puzzle.get.GetBoardSpot(m_crTop);
		Vector3 vPos = bsTop.localPosition;
		vPos += pf.transform.localPosition;
		transform.localPosition = vPos;
		m_vOffsetFromBottom = bsTop.localPosition - bsBottom.localPosition;
	}

	/// <summary>
	/// With an intro, the cells are cleared later, when the animator sends "IntroBreakPieces";
	/// without one, they are cleared immediately.
	/// </summary>
	public void AddToBoard( bool bPlayIntro, CRPair direction )
	{
		SetCharacterAim( direction.asVector );
		if( bPlayIntro )
		{
			playingIntro = true;
			// initiate the intro if this guy has one.
			if( m_FollowerAnimator != null )
			{
				m_FollowerAnimator.applyRootMotion = true;
				m_FollowerAnimator.SetTrigger( "enter" );
			}
			if( m_friend != null && m_friend.actor != null)
			{
				m_attach = m_friend.actor.transform;
			}
		}
		else
		{
			UpdateBoardCells( m_crTop, m_crBottom );
		}
	}
	
	// Validate that our friend can move to the target spot.
	private static bool CanPath( BoardSpot bsFrom, BoardSpot bsTo )
	{
		// A spot can be entered only if it is not scroll-clipped, is on the board, and has a path
		// or is custom-filled; the source spot is ignored.
		return !bsTo.isScrollClipped && !bsTo.offBoard && ( bsTo.hasPath || bsTo.isCustomFilled ) ;
	}

	/// <summary>
	/// Uses the distance cached on bsFrom by the manager's BuildExit, and falls back to the
	/// puzzle's default estimate.
	/// </summary>
	private static int CalcCostToTarget( BoardSpot bsFrom, BoardSpot bsTarget )
	{
		int nCost = 0;
		if( bsFrom.pathDistanceToOtherSpots.TryGetValue(bsTarget, out nCost) )
		{
			return nCost;
		}

		return Puzzle.get.DefaultCostToTarget(bsFrom, bsTarget);
	}
}
