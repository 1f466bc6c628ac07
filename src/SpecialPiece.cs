/*
 * Runs the lifecycle of a special piece attached to a puzzle piece. It looks up effects for its
 * mod type, plays the create, pending, activate and trigger effects, and counts board and splash
 * effects still running so callers can wait for them. A hit marks the piece active with the
 * Puzzle, then runs a coroutine sequence: take a score ID, activate, build a destination list,
 * trigger, hand the list to the puzzle for destruction, then wait and clean up. SPColorBomb
 * overrides that sequence with a radial sweep. The sweep schedules each matching piece by its
 * distance from the bomb, then hits or replaces those pieces once the ring has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpecialPiece : MonoBehaviour
{
	/// <summary>
	/// One instance per effect phase, kept so effects spawned as children can be destroyed in
	/// OnDisable; the color bomb destroys the create instance itself when hit.
	/// </summary>
	protected PieceEffect.Instance	m_createEffectInstance 		= new PieceEffect.Instance();
	protected PieceEffect.Instance	m_pendingEffectInstance 	= new PieceEffect.Instance();
	protected PieceEffect.Instance	m_activateEffectInstance 	= new PieceEffect.Instance();
	protected PieceEffect.Instance	m_triggerEffectInstance 	= new PieceEffect.Instance();
	protected SpecialPieceEffects	m_effects;
	protected PuzzlePiece m_pp;
	protected Color m_color;
	/// <summary>
	/// Set true by Hit and cleared by crWaitForDestroy, by the color bomb before its final wait,
	/// and by OnDisable.
	/// </summary>
	public bool waitForTrigger { get; set; }
	/// <summary>
	/// Kept paired with Puzzle.get.AddActiveSpecialPiece/RemoveActiveSpecialPiece: the add happens
	/// only on the false-to-true change in Hit, and each reset to false does the matching remove.
	/// </summary>
	public bool isActive { get; private set; }
	
	// Effect Management
	private int m_nBoardEffectsPlaying = 0;
	private int m_nSplashEffectsPlaying = 0;
	/// <summary>
	/// Non-null only while crPlayBoardEffect awaits a board effect; a second overlapping board
	/// effect overwrites it.
	/// </summary>
	private BoardEffect m_pBoardEffect;
	public float m_WaitForDestroy = 0f;	// how long to wait before issuing the final Destruction call
	/// <summary>
	/// Recorded by getScoreID so ReplacePuzzlePiece can add frosting score to the same score set.
	/// </summary>
	private int m_ScoreID = 0;
	
	/// <summary>
	/// Effects are resolved only when the Puzzle and its game resources exist; otherwise Start
	/// tries again. A piece assigned earlier is re-applied so its create effect plays now that
	/// effects are known.
	/// </summary>
	protected void OnEnable()
	{
		if ( m_effects == null )
		{
			PuzzlePieceMod ppm = GetComponent<PuzzlePieceMod>();
			if ( Puzzle.get != null && Puzzle.get.puzzleLevelGameRes != null)
				m_effects = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetEffects(ppm.m_Type);
			if ( m_pp != null )
				SetPuzzlePiece(m_pp);
		}
	}
	
	/// <summary>
	/// Resets per-use state for reuse: the counters are zeroed, and only effect instances flagged
	/// as children are destroyed. Active status is released so the Puzzle's count stays balanced.
	/// The scale is restored after the hit sequence set it to zero.
	/// </summary>
	protected void OnDisable()
	{
		m_pp = null;
		m_nBoardEffectsPlaying = 0;
		m_nSplashEffectsPlaying = 0;
		waitForTrigger = false;
		if ( m_effects != null )
		{
			if ( m_effects.m_PendingEffect.m_FxAsChild )
				m_pendingEffectInstance.Destroy();
			if ( m_effects.m_ActivateEffect.m_FxAsChild )
				m_activateEffectInstance.Destroy();
			if ( m_effects.m_TriggerEffect.m_FxAsChild )
				m_triggerEffectInstance.Destroy();
		}
		if ( isActive )
		{
			Puzzle.get.RemoveActiveSpecialPiece();
			isActive = false;
		}
		transform.localScale = Vector3.one;
	}
	
	protected void Awake() 
	{
	}
	
	/// <summary>
	/// Fallback lookup through puzzleLevelData for when OnEnable ran before the puzzle resources
	/// were ready.
	/// </summary>
	void Start()
	{
		if ( m_effects == null )
		{
			PuzzlePieceMod ppm = GetComponent<PuzzlePieceMod>();
			m_effects = Puzzle.get.puzzleLevelData.puzzleLevelGameRes.m_SpecialPieceInfo.GetEffects(ppm.m_Type);
			if ( m_pp != null )
				SetPuzzlePiece(m_pp);
		}
	}
	
	/// <summary>
	/// The create effect plays only if effects are already loaded; otherwise OnEnable or Start
	/// calls this again once they are.
	/// </summary>
	public void SetPuzzlePiece(PuzzlePiece pp)
	{
		m_pp = pp;
		if( m_pp )
		{
			m_color = pp.m_FXColor;
			if ( m_effects != null )
				PlayEffect(m_effects.m_CreateEffect, null, m_createEffectInstance);
		}
	}
	
	public PuzzlePiece GetPuzzlePiece()
	{
		return m_pp;
	}
	
	/// <summary>
	/// Each phase coroutine plays its effect and, when ShouldWaitForEffect says so, yields until it
	/// finishes, so a caller yielding on it is sequenced after the effect.
	/// </summary>
	public IEnumerator crPending()
	{
		if ( m_effects == null )
			yield break;
		PlayEffect(m_effects.m_PendingEffect, null, m_pendingEffectInstance);
		if ( ShouldWaitForEffect(m_effects.m_PendingEffect) )
			yield return StartCoroutine(WaitForEffect(m_effects.m_PendingEffect));
	}
	
	public IEnumerator crActivate()
	{
		if ( m_effects == null )
			yield break;	
		PlayEffect(m_effects.m_ActivateEffect, null, m_activateEffectInstance);
		if ( ShouldWaitForEffect(m_effects.m_ActivateEffect) )
			yield return StartCoroutine(WaitForEffect(m_effects.m_ActivateEffect));
	}
	
	/// <summary>
	/// Besides the trigger effect, starts a splash toward every destination in destList.
	/// </summary>
	public IEnumerator crTrigger(PuzzlePieceMod.DestList destList)
	{
		if ( m_effects == null )
			yield break;
		PlayEffect(m_effects.m_TriggerEffect, destList, m_triggerEffectInstance);
		PlayEffectOnDestList(m_effects.m_HitPieceEffect, destList);
		if ( ShouldWaitForEffect(m_effects.m_TriggerEffect) )
			yield return StartCoroutine(WaitForEffect(m_effects.m_TriggerEffect));
	}
	
	public IEnumerator crWaitForEffects()
	{
		while ( m_nBoardEffectsPlaying > 0 || m_nSplashEffectsPlaying > 0 )
			yield return null;
	}
	
	public BoardEffect GetBoardEffect()
	{
		return m_pBoardEffect;
	}
	
	// Play the effect
	private void PlayEffect(PieceEffect pe, PuzzlePieceMod.DestList destList=null, PieceEffect.Instance instance=null)
	{
		if ( Puzzle.get != null && Puzzle.get.PuzzleInitialized )
			pe.PlaySound();
		Transform t = transform;
		if ( m_pp != null )
			t = pe.m_FxAffectedByPieceAnim ? m_pp.animAttach : m_pp.transform;
		PuzzlePiece.eMatchingPieceType fxType = PuzzlePiece.eMatchingPieceType.none;
		if ( m_pp != null )
		{
			m_color = m_pp.m_FXColor;
			fxType = m_pp.m_MatchingPieceType;
		}
		pe.PlayFX(t, m_color, destList, fxType, instance);
		
		if ( t != null )
			pe.PlayPiecePopFX(t.gameObject, t.position, m_color);
		if ( m_pp != null )
			pe.PlayAnim(m_pp.gameObject);
		else
			pe.PlayAnim(this.gameObject);
		
		++m_nBoardEffectsPlaying;
		StartCoroutine(crPlayBoardEffect(pe.m_boardEffect, destList));
	}
	
	/// <summary>
	/// Waiting is needed when the effect has a positive duration or is flagged to wait for board
	/// effects.
	/// </summary>
	private bool ShouldWaitForEffect(PieceEffect pe)
	{
		if ( pe.m_duration > 0 || pe.m_WaitForBoardEffect )
			return true;
		return false;
	}
	
	/// <summary>
	/// Duration comes first, then crWaitForEffects; that waits for every board and splash effect
	/// this piece is running, not only this one.
	/// </summary>
	private IEnumerator WaitForEffect(PieceEffect pe)
	{
		if ( pe.m_duration > 0 )
			yield return new WaitForSeconds(pe.m_duration);
		if ( pe.m_WaitForBoardEffect )
			yield return StartCoroutine(crWaitForEffects());
	}
	
	/// <summary>
	/// The board effect is built under the piece's parent at the piece's local position and played
	/// from the piece's coordinates. Only available, non-special, non-dropper pieces, plus this
	/// piece's own, are registered as affected. The effect is destroyed after it finishes. The
	/// counter drops at the end whether or not anything was built.
	/// </summary>
	private IEnumerator crPlayBoardEffect(BoardEffect bePrefab, PuzzlePieceMod.DestList destList = null)
	{
		// Build a new board effect
		if ( m_pp != null && bePrefab != null )
		{
			GameObject goBoardEffect = Prefabber.Build(bePrefab.gameObject, ((m_pp != null)? m_pp.transform.parent : transform.parent), true);
			goBoardEffect.transform.localPosition = m_pp.transform.localPosition;
			m_pBoardEffect = goBoardEffect.GetComponent<BoardEffect>();
			
			// Run it
			m_pBoardEffect.Play(m_pp.coordinates, BoardEffect.ERotation.Rot_0);
			if ( destList != null )
			{
				destList.hitByBoardEffect = true;
				foreach ( PuzzlePiece pp in destList.Pieces() )
				{
					if ( pp )
					{
						if ((pp.IsAvailable && !pp.IsSpecialPiece && !pp.IsDropper) || pp == m_pp)
						{
							m_pBoardEffect.AddAffectedPiece(pp);
						}
					}
				}
			}
			yield return StartCoroutine(m_pBoardEffect.crWaitForFinish());
			m_pBoardEffect = null;
			
			// Kill it
			ZDestroy.Destroy(goBoardEffect);
		}			
		--m_nBoardEffectsPlaying;
	}
	
	/// <summary>
	/// Targets pieces when the list holds piece lists, otherwise every on-board spot; nothing plays
	/// without a splash prefab.
	/// </summary>
	private void PlayEffectOnDestList(PieceEffect pe, PuzzlePieceMod.DestList destList)
	{
		if ( destList == null )
			return;
		if ( destList.ppLists != null )
		{
			if ( m_effects.m_SplashPiecePrefab != null )
			{
				foreach (PuzzlePiece pp in destList.Pieces())
				{
					StartCoroutine(crPlaySplashHitEffectOnPiece(pe, pp, destList, AnimateToTargetEvent.eAnimType.BubbleToPuzzlePiece, m_effects.m_SplashPiecePrefab));						
				}
			}
		}
		else
		{
			if ( m_effects.m_SplashPiecePrefab != null )
			{
				foreach ( BoardSpot bs in destList.BoardSpots() )
				{
					if ( bs != null && bs.offBoard == false )
					{
						StartCoroutine(crPlaySplashHitEffectOnBoardSpot(pe, bs, destList, AnimateToTargetEvent.eAnimType.BubbleToPuzzlePiece, m_effects.m_SplashPiecePrefab));						
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A null prefab returns before the counter is raised, keeping it balanced. The splash is
	/// tinted, placed at startingPos on this object's layer, and animated to t. It stays counted
	/// until that animation finishes.
	/// </summary>
	protected IEnumerator crPlaySplash(Vector3 startingPos, Transform t, Color color, Color colorMult, PuzzlePieceMod.DestList destList, AnimateToTargetEvent.eAnimType eAnimType, GameObject pPrefab)
	{
		if ( pPrefab == null )
			yield break;
		
		++m_nSplashEffectsPlaying;
		
		GameObject splash = Prefabber.Build(pPrefab, transform.parent, true);
		
		// See if there is a specific Color Replace 
		FrostingReplaceEffect replaceEffects = splash.GetComponent<FrostingReplaceEffect>();
		if (replaceEffects != null && destList != null)
		{
			replaceEffects.ActivateType( destList.replacePieceModType );
		}

		// If we pulled from a SpecialPiece, update the effects
		FxTintColor fxTint = splash ? splash.GetComponent<FxTintColor>() : null;
		if ( fxTint != null )
		{
			fxTint.SetColorDirect(color);
			fxTint.SetMultColorDirect(colorMult);
		}
		ParticleColor fxParticleColor = splash.GetComponent<ParticleColor>();
		if ( fxParticleColor != null )
		{
			fxParticleColor.SetColor(colorMult);
		}

		splash.transform.position = startingPos;
		splash.layer = gameObject.layer;
		
		yield return StartCoroutine(UIGlobal.instance.crAnimateToTarget( new AnimateToTargetEvent(splash, splash.transform, t, Puzzle.get.transform, eAnimType, false, false), true));
		
		--m_nSplashEffectsPlaying;
	}

	/// <summary>
	/// When no replacement mods are counted, the splash uses this special piece's colors; otherwise
	/// it uses the hit piece's colors. In both cases FXColor2 is the color and FXColor the
	/// multiplier.
	/// </summary>
	public IEnumerator crPlaySplashHitEffectOnPiece(PieceEffect pe, PuzzlePiece pp, PuzzlePieceMod.DestList destList, AnimateToTargetEvent.eAnimType eAnimType, GameObject pPrefab)
	{		
		// For special pieces that get modified by falling on normal pieces,
		// go ahead and use the effects of the normal piece getting modified.
		Color color;
		Color colorMult;
		if ( destList.replacePieceModCount == 0 )
		{
			// Fix for the SUPER SPOIL Frosting SPLASH EFFECTS bug
			color /*color2*/ = m_pp.m_FXColor2;
			colorMult /*mult*/ = m_pp.m_FXColor;
		}
		else
		{		
			color /*color2*/ = pp.m_FXColor2;
			colorMult /*mult*/ = pp.m_FXColor;
		}
		
		yield return StartCoroutine(crPlaySplash(transform.position, pp.transform, color, colorMult, destList, eAnimType,pPrefab));
	}

	/// <summary>
	/// Same color choice as for pieces, but it also falls back to this piece's colors when the spot
	/// holds no piece.
	/// </summary>
	public IEnumerator crPlaySplashHitEffectOnBoardSpot(PieceEffect pe, BoardSpot bs, PuzzlePieceMod.DestList destList, AnimateToTargetEvent.eAnimType eAnimType, GameObject pPrefab)
	{		
		// For special pieces that get modified by falling on noraml pieces,
		// go ahead and use the effects of the normal piece getting modified.
		Color color;
		Color colorMult;
		if ( destList.replacePieceModCount == 0
			|| bs.puzzlePiece == null )
		{
			color = m_pp.m_FXColor2;
			colorMult = m_pp.m_FXColor;
		}
		else
		{			
			color = bs.puzzlePiece.m_FXColor2;
			colorMult = bs.puzzlePiece.m_FXColor;
		}
		yield return StartCoroutine(crPlaySplash(transform.position, bs.transform, color, colorMult, destList, eAnimType, pPrefab));
	}
		
	// Trigger the special piece
	public void Hit(BoardSpot bs, PuzzlePiece pp, PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse, Puzzle.HitInfo hitInfo)
	{
		if ( isActive == false )
		{
			isActive = true;
			Puzzle.get.AddActiveSpecialPiece();
		}
		waitForTrigger = true;
		
		StartCoroutine(crHitSpecialPiece(bs, pp, ppm, puzzle, bUserTriggered, bReuse, hitInfo));
	}
	
	/// <summary>
	/// A preset score set ID on the piece is used once and reset to 0; when none exists, a new ID
	/// comes from the score handler. Example: preset 7 returns 7 and leaves the piece at 0; preset
	/// 0 calls getID(). The pop position is set at this object.
	/// </summary>
	protected int getScoreID( PuzzlePiece pp )
	{
		int nScoreID = 0;
		if ( pp != null )
		{
			nScoreID = pp.presetScoreSetID;
			pp.presetScoreSetID = 0;
		}
		if ( nScoreID == 0 )
			nScoreID = Puzzle.get.m_ScoreHandler.getID();
		Puzzle.get.m_ScoreHandler.setPopPosition(nScoreID, transform.position);
		m_ScoreID = nScoreID;
		return nScoreID;
	}
	
	/// <summary>
	/// The mod bonus is computed from the number of board spots in the destination list. Unless
	/// reused, the source piece is hidden, set to die silently and shrunk to zero scale. Example:
	/// start at 10.0, trigger done at 10.4; 0.4 &gt; 0.25, so destructionRound advances.
	/// </summary>
	protected virtual IEnumerator crHitSpecialPiece(BoardSpot bs, PuzzlePiece pp, PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse, Puzzle.HitInfo hitInfo)
	{
		int nScoreID = getScoreID(pp);
		double fStartHitTime = Puzzle.get.puzzleTime;
		
		// Weirdness with lifecycle - play the Activate effor and THEN build the destList
		yield return StartCoroutine(crActivate());		
		PuzzlePieceMod.DestList destList = ppm.MakeDestList(bReuse, hitInfo.m_bSpreadFrosting);				
		destList.scoreSetID = nScoreID;
		ZEventSystem.Raise(new PuzzlePieceModActivatedEvent(pp != null ? bs: null, ppm.m_Type));
		destList.BuildPPList();
		Puzzle.get.m_ScoreHandler.addScore(ScoreRes.Get.CalcModBonusPoints(ppm.m_Type, destList.bsList.Count), nScoreID);
		
		// Make a list of pieces that will be destroyed when we pop
		destList.color = (pp == null) ? bs.fxColor : pp.m_FXColor;
		
		if ( !bReuse && pp != null )
		{
			ppm.SetTriggered();
			pp.StopAllAnims(PuzzlePiece.eAnimLayers.piece);
			pp.PlayAnim(puzzle.puzzleLevelGameRes.m_SpecialPieceInfo.m_hideAnimClip, true, PuzzlePiece.eAnimLayers.all);
			pp.m_DieMode = PuzzlePiece.eDieModes.silent;
			transform.localScale = Vector3.zero;
		}
		
		yield return StartCoroutine(crTrigger(destList));
		
		// Play the effect on all the affected pieces
		PieceEffect pe = null;
		if ( m_effects != null)
			pe = m_effects.m_HitPieceEffect;
		
		double fHitTime = Puzzle.get.puzzleTime;
		if ( (fHitTime - fStartHitTime) > 0.25f )
			Puzzle.get.destructionRound++;
		
		// Started on the Puzzle's own MonoBehaviour, so the destruction coroutine is owned by the
		// puzzle rather than this piece.
		yield return Puzzle.get.StartCoroutine( puzzle.ProcessDestructionList(destList, bUserTriggered, pe));
				
	    yield return StartCoroutine(crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
	}


	/// <summary>
	/// Waits the optional delay and all running effects, then clears the trigger and active state.
	/// The mod object is destroyed only when not reused and when it is a separate object from the
	/// PuzzlePiece.
	/// </summary>
	protected virtual IEnumerator crWaitForDestroy(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		if ( m_WaitForDestroy > 0 )
			yield return new WaitForSeconds(m_WaitForDestroy);
		
		yield return StartCoroutine(crWaitForEffects());
		
		waitForTrigger = false;		
		if ( isActive )
		{
			Puzzle.get.RemoveActiveSpecialPiece();
			isActive = false;
		}
				
		if ( bReuse == false 
			&& ppm.gameObject != null 
			&& ppm.gameObject.GetComponent<PuzzlePiece>() == null)			
			ZDestroy.Destroy(ppm.gameObject);
	}
		
	/// <summary>
	/// Swaps pp for a piece of newPieceType and attaches the powerup mod of newModType. When
	/// frosted, frosting spreads to the spot the old piece moves to and scores under m_ScoreID.
	/// Buildable pieces get nReplaceModCount - 1 layers (count 3 adds 2). The new piece is returned
	/// only when a mod prefab exists; otherwise the swap still happens but null is returned.
	/// </summary>
	protected PuzzlePiece ReplacePuzzlePiece(PuzzlePiece.eMatchingPieceType newPieceType
		, PuzzlePieceMod.eTypes newModType
		, int nReplaceModCount
		, PuzzlePiece pp
		, bool bFrosted
		, bool bRandomLineClear)
	{	
		newModType = RandomizeLineClear(newModType, bRandomLineClear);
		GameObject pcPrefab = Game.Get.levelSetPrefabs.getPiecePrefab(newPieceType, newModType);
		GameObject modPrefab = PuzzlePieceMod.GetPowerupMod(newModType);
		
		// Replace the piece..
		if ( pcPrefab != null )
		{
			PuzzlePiece ppPrefab = pcPrefab.GetComponent<PuzzlePiece>();
			if ( ppPrefab != null )
			{
				if ( bFrosted == true )
				{
					if ( true == pp.boardSpotMovingTo.SpreadFrosting(1) )
					{
						Puzzle.get.m_ScoreHandler.addScore(ScoreRes.Get.m_FrostedSquare, m_ScoreID);
					}

				}
				
				PuzzlePiece ppNew = Puzzle.get.ReplacePiece(pp, ppPrefab);
				PuzzlePieceBuildOnMerge ppBuildable = ppNew.GetBuildOnMerge();
				if ( ppBuildable != null )
				{
					ppBuildable.TryAddLayer(nReplaceModCount - 1);
				}
				
				// ... and attach the special piece
				if ( modPrefab != null )
				{
					ppNew.AttachSpecialPiece(modPrefab);
					ppNew.BreakFromCase = true;
					return ppNew;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Only row and column clears are affected. When randomizing, the shared toggle alternates: 0
	/// gives RowClear and sets 1, and the next call gives ColumnClear and sets 0. An explicit
	/// RowClear sets the toggle to 1, so the next randomized pick is ColumnClear, and the reverse
	/// for ColumnClear.
	/// </summary>
	public static PuzzlePieceMod.eTypes RandomizeLineClear(PuzzlePieceMod.eTypes modType, bool bRandomize)
	{
		if ( modType == PuzzlePieceMod.eTypes.RowClear || modType == PuzzlePieceMod.eTypes.ColumnClear )
		{
			if ( bRandomize )
			{
				if ( ms_nLineClearToggle == 0 )
					modType = PuzzlePieceMod.eTypes.RowClear;
				else
					modType = PuzzlePieceMod.eTypes.ColumnClear;
				
				ms_nLineClearToggle = (ms_nLineClearToggle + 1) % 2;
			}
			else
			{
				if ( modType == PuzzlePieceMod.eTypes.RowClear )
					ms_nLineClearToggle = 1;
				else if ( modType == PuzzlePieceMod.eTypes.ColumnClear )
					ms_nLineClearToggle = 0;
			}
		}
		return modType;
	}
	
	public static void SortPiecesByPosition(List<PuzzlePiece> ppl)
	{
        Puzzle.SortByPiecesByPosition(ppl);
	}
	
	/// <summary>
	/// Static, so the alternation is shared by every special piece.
	/// </summary>
	static int ms_nLineClearToggle;
}

/// <summary>
/// Color bomb: hits, or replaces, every piece of one matching type, or every piece for a double
/// bomb, in order of distance from the bomb.
/// </summary>
public class SPColorBomb : SpecialPiece
{
	/// <summary>
	/// True while crHitPieces runs; crHitPiecesRadial waits for it before the final hits.
	/// </summary>
	private bool m_hittingPieces=false;
	/// <summary>
	/// Parallel lists: m_timeToHit[i] is the puzzle time at which m_ppToHit[i] is reached, and -1
	/// once it has been processed.
	/// </summary>
	private List<PuzzlePiece>	m_ppToHit = new List<PuzzlePiece>(96);
	/// <summary>
	/// Pieces produced by replacement, hit or enqueued after the sweep ends.
	/// </summary>
	private List<PuzzlePiece>	m_ppReplace = new List<PuzzlePiece>(96);
	private List<double>		m_timeToHit = new List<double>(96);
	
	/// <summary>
	/// Requirement stats count a double bomb as two bombs. The source piece and both spots hold
	/// fill so nothing drops during the sweep. Trigger runs with no destination list.
	/// destroyedByPieceType is reset afterwards so the next use picks a type again.
	/// </summary>
	protected override IEnumerator crHitSpecialPiece(BoardSpot bs, PuzzlePiece pp, PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse, Puzzle.HitInfo hitInfo)
	{
		if ( ppm.m_Type == PuzzlePieceMod.eTypes.DoubleColorBomb )
		{
			StandaloneShareRes.AddRequirementValue(StandaloneShareRes.RequirementTypes.colorbombs_used, 2);
			StandaloneShareRes.AddRequirementValue(StandaloneShareRes.RequirementTypes.double_colorbomb_used, 1);
		}
		else
		{
			StandaloneShareRes.AddRequirementValue(StandaloneShareRes.RequirementTypes.colorbombs_used, 1);
		}

		int nScoreID = getScoreID(pp);
		if ( bReuse == false && pp != null )
		{
			ppm.SetTriggered();
			pp.StopAllAnims(PuzzlePiece.eAnimLayers.piece);
			pp.PlayAnim(puzzle.puzzleLevelGameRes.m_SpecialPieceInfo.m_hideAnimClip, true, PuzzlePiece.eAnimLayers.all);
			pp.m_DieMode = PuzzlePiece.eDieModes.silent;
			transform.localScale = Vector3.zero;
		}

		// Keep the pieces from being dropped
		if ( pp != null )
			pp.holdFill = true;
		BoardSpot bsFrom = hitInfo.m_bsMergeFrom;
		puzzle.HoldFill(bsFrom);
		puzzle.HoldFill(bs);
		StartCoroutine( crPlayImpactSound() );
		
		m_createEffectInstance.Destroy();
		
		yield return StartCoroutine(crActivate());
		yield return StartCoroutine(crTrigger(null));

		bool bFrosted = hitInfo.m_bSpreadFrosting || bs.frosted;
		yield return StartCoroutine(crHitPiecesRadial(bs, ppm, Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_RadialSpeed, bFrosted, nScoreID ));
		Puzzle.get.m_ScoreHandler.flushScore(nScoreID);
		
		ppm.destroyedByPieceType = PuzzlePiece.eMatchingPieceType.none;
		
		// Pieces will start dropping again
		if ( pp != null )
			pp.holdFill = false;
		puzzle.ReleaseFill(bsFrom);
		puzzle.ReleaseFill(bs);
		waitForTrigger = false;		
		yield return StartCoroutine(crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse ));
	}
	
	/// <summary>
	/// Runs alongside the hit sequence and delays only the explosion sound.
	/// </summary>
	private IEnumerator crPlayImpactSound()
	{
		yield return new WaitForSeconds( Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_ImpactSoundDelay );
		zAudioController.Play("ColorBombExplode");
	}

	/// <summary>
	/// With no target type, the most common type on the board is chosen. crHitPieces is started
	/// without waiting, so hits proceed while the ring is drawn. The radius grows by fSpeed times
	/// frame time; for example, speed 10 at 0.02 s per frame adds 0.2 each frame. After the
	/// pre-destroy wait and crHitPieces ending, pieces are sorted by position and hit.
	/// </summary>
	private IEnumerator crHitPiecesRadial(BoardSpot bs, PuzzlePieceMod ppm, float fSpeed, bool bFrosted, int nScoreID)
	{
		bool bReplace = ppm.m_Type == PuzzlePieceMod.eTypes.ReplaceColorBomb;
		bool bHitAll = ppm.m_Type == PuzzlePieceMod.eTypes.DoubleColorBomb;
		if (ppm.destroyedByPieceType == PuzzlePiece.eMatchingPieceType.none)
		{
			ppm.destroyedByPieceType = Puzzle.get.GetMostCommonPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType.none);
		}
	    Color fxColor = Puzzle.get.puzzleLevelGameRes.m_PieceInfo.GetTypeSettings(ppm.destroyedByPieceType).m_FXColor;
		StartCoroutine(crHitPieces(bs, ppm, fSpeed, bHitAll, bReplace, bFrosted));
		
		float fRadius = 0;
		float fPrevRadius = -1;
		while ( fRadius < Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_RadialDistance )
		{
			HighlightBoardAtRadius(ppm, bs, fRadius, fPrevRadius, m_effects.m_HitPieceEffect, fxColor, bReplace, bHitAll, bFrosted );
			yield return null;
			
			fPrevRadius = fRadius;
			fRadius += (fSpeed * Time.deltaTime);
		}
		
		yield return new WaitForSeconds( Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PreDestroyWait );
		while( m_hittingPieces )
			yield return null;
		
		Puzzle.HitInfo hitInfo = new Puzzle.HitInfo( 0, null, 0, false, false, bFrosted, false, nScoreID, true );
		hitInfo.m_pieceEffect = m_effects.m_HitPieceEffect;
		hitInfo.m_pieceEffectColor = fxColor;
		
		if ( !bReplace )
		{
			// Sort the piece list by location to create interesting blast effects
			SpecialPiece.SortPiecesByPosition(m_ppToHit);

			// Hit the Puzzle Game that these pieces are destroyed
			foreach( PuzzlePiece pp in m_ppToHit)
			{
				// IsUsed was set when the piece was scheduled in BuildHitList and is cleared here
				// before the real hit.
				pp.IsUsed = false;
				if ( pp != null && pp.IsAvailable )
					Puzzle.get.HitPuzzlePiece(pp, hitInfo);
			}
		}
		else
		{
			// Sort the piece list by location to create interesting blast effects
			SpecialPiece.SortPiecesByPosition(m_ppReplace);

			foreach( PuzzlePiece pp in m_ppReplace)
			{
				pp.IsUsed = false;
				if ( pp != null && pp.IsAvailable )
				{
					// Encased or build-to-destroy pieces take a direct hit; the rest go to the
					// match-three pending queue.
					if ( pp.IsEncased || pp.IsDestroyOnlyWhenFullyBuilt )
						Puzzle.get.HitPuzzlePiece(pp, hitInfo);
					else
						Puzzle.get.MatchThree_EnqueuePendingPiece(pp, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Scans every on-board spot. A piece matches by type, where none never matches, or always when
	/// bHitAll is set. Impact time is start plus distance over speed: distance 3 at speed 6 is
	/// start + 0.5. Matched pieces are marked used and their special piece is removed from the
	/// pending match-three queue.
	/// </summary>
	private void BuildHitList(double fStartTime, PuzzlePieceMod ppm, BoardSpot bs, float fSpeed, bool bHitAll)
	{
		PuzzlePiece.eMatchingPieceType pptToMatch = ppm.destroyedByPieceType;
		Vector3 vBasePos = bs.localPosition;
		CRPair crp;
		for ( crp.row = 0; crp.row < Puzzle.get.rows; crp.row++)
		{
			for ( crp.col = 0; crp.col < Puzzle.get.cols; crp.col++)
			{
				BoardSpot bspot = Puzzle.get.GetBoardSpotFast(crp);
				if ( bspot.offBoard )
					continue;
				foreach(PuzzlePiece pp in bspot.piecesOnBoardspot)
				{
					bool bCompare = (pp.m_MatchingPieceType == pptToMatch && pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none) || bHitAll;
					if( pp.IsAvailable )
					{
						if ( bCompare )
						{
							Vector3 vCurrPos = bspot.localPosition;
							Vector3 vDelta = vCurrPos - vBasePos;
							float fDist = vDelta.magnitude;
							float fTimeToImpact = fDist / fSpeed;
							
							pp.IsUsed = true;
							if ( pp.specialPiece != null )
								Puzzle.get.MatchThree_RemovePendingSpecialPiece(pp.specialPiece);
							m_ppToHit.Add(pp);
							m_timeToHit.Add(fTimeToImpact + fStartTime);
						}
					}
				}
			}
		}	
	}
	
	/// <summary>
	/// Squared distances avoid square roots. A spot gets the hit effect the frame the ring first
	/// covers it, with distance squared in (prev², r²]: prev 1.0 and r 1.5 covers distance 1.2,
	/// since 1.44 lies in (1, 2.25]. The fPrevRadius &lt; 0 test is needed on the first frame
	/// because (-1)² is 1, not below 0.
	/// </summary>
	private void HighlightBoardAtRadius(PuzzlePieceMod ppm, BoardSpot bs, float fRadius, float fPrevRadius, PieceEffect pe, Color colorEffect, bool bReplace, bool bHitAll, bool bFrosted)
	{
		PuzzlePiece.eMatchingPieceType pptToMatch = ppm.destroyedByPieceType;
		float fRadSq = fRadius*fRadius;
		float fPrevRadSq = fPrevRadius*fPrevRadius;
		CRPair crp;
		for ( crp.row = 0; crp.row < Puzzle.get.rows; crp.row++)
		{
			for ( crp.col = 0; crp.col < Puzzle.get.cols; crp.col++)
			{
				BoardSpot bspot = Puzzle.get.GetBoardSpotFast(crp);
				if ( bspot.offBoard )
					continue;
				Vector3 vCurrPos = bspot.localPosition;
				Vector3 vDelta = vCurrPos - bs.localPosition;
				float fDistSq = vDelta.sqrMagnitude;
				if ( fDistSq <= fRadSq )
				{		
					if ( fDistSq > fPrevRadSq || fPrevRadius < 0 )
						Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_HitSpotEffect.PlayBoardSpotEffect(
							bspot
							, colorEffect
							, null
							, pptToMatch
							);
				}
			}
		}
	}

	/// <summary>
	/// Each frame it rebuilds the schedule and processes every entry whose time has passed. The
	/// loop ends on the first frame where no entry is still in the future, including an empty list,
	/// and then clears m_hittingPieces.
	/// </summary>
	private IEnumerator crHitPieces(BoardSpot bs, PuzzlePieceMod ppm, float fSpeed, bool bHitAll, bool bReplace, bool bFrosted)
	{
		m_hittingPieces = true;
		m_ppReplace.Clear();
		m_ppToHit.Clear();
		m_timeToHit.Clear();
		
		double fStartTime = Puzzle.get.puzzleTime;
		bool bContinue = true;
		while ( bContinue )
		{
			BuildHitList(fStartTime, ppm, bs, fSpeed, bHitAll);
			bContinue = false;
			for ( int i = 0 ; i < m_ppToHit.Count ; i++ )
			{
				PuzzlePiece pp = m_ppToHit[i];
				double fHitTime = m_timeToHit[i];
				double fCurrTime = Puzzle.get.puzzleTime;
				if ( fHitTime < 0 )
				{
					continue;
				}
				
				if ( fHitTime > fCurrTime )
				{
					bContinue = true;
				}
				else
				{
					m_timeToHit[i] = -1;
					
					if ( bReplace == false )
					{
						Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PopupPieceEffect.PlayPieceEffect(
							pp
							, null
							, null
							, null
							);
					}
					else
					{
						pp.IsUsed = false;
						PuzzlePiece ppNew = null;
						// Special pieces are kept in place rather than swapped, and only their
						// build layers are topped up.
						if ( pp.IsSpecialPiece )
						{
							PuzzlePieceBuildOnMerge ppBuildable = pp.GetBuildOnMerge();
							if ( ppBuildable != null )
							{
								// Tops layers up to the bomb's mod count: count 3 on layer 1 adds
								// 2, and a layer of 3 or more adds nothing.
								int nCountToAdd = ppm.destroyedByPieceModCount - ppBuildable.layer;
								if ( nCountToAdd > 0 )
									ppBuildable.TryAddLayer( nCountToAdd );
							}
							ppNew = pp;
						}
						else
						{
							// Passes true to randomize line clears, so several line-clear
							// replacements alternate between rows and columns.
							ppNew = ReplacePuzzlePiece(ppm.destroyedByPieceType, ppm.destroyedByPieceMod, ppm.destroyedByPieceModCount, pp, bFrosted, true);
						}
							
						if ( ppNew != null )
						{
							// Marked used and collected so the sweep's end hits or enqueues it
							// once.
							ppNew.IsUsed = true;
							m_ppReplace.Add(ppNew);
							Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PopupPieceEffect.PlayPieceEffect(
							    ppNew
								, null
								, null
								, null);
						}
					}
				}
			}
			yield return null;
		}
		m_hittingPieces = false;
	}	
}
