/*
 * Runs one board piece from creation to death: it joins a board spot through AttachTo and Detach,
 * and the drawn transform follows on its own in Update through one of three motions (a fill along
 * a waypoint path, or a timed, eased swap or fly). Setup pulls colours and settings from
 * Puzzle.get's level resources, registers the piece's mods and adds it to the puzzle. Puzzle.get
 * must exist before any Setup, move or Die call, since those paths use it without a null check.
 * Die releases the spot, tells the puzzle, asks for a fill and then plays the death, while
 * crDisplacePiece swaps a special piece onto the nearest plain piece's spot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One piece on the board. The piece keeps the spot it belongs to (boardSpot, set as soon as it is
/// sent somewhere) apart from where it is drawn, which catches up in Update.
/// </summary>
public class PuzzlePiece : MonoBehaviour
{
	// NOTE: the colour types line up with CommonLevelSetRes.ePrefabTypes - 1 (P1 is cherry).
	public enum eMatchingPieceType
	{
		/// <summary>
		/// The prefab default; a piece left at none never counts as a matching type.
		/// </summary>
		none = -1,
		cherry = 0,
		orange,
		lemon,
		apple,
		blueberry,
		plum,
		Collectible_Layer0,
		Collectible_Layer1,
		Collectible_Layer2,
	}

	/// <summary>
	/// nonmatching makes IsMatchingType false and matchAll makes IsMatchAllPiece true; special
	/// settings can override this (see SetSpecialPieceSettings).
	/// </summary>
	public enum eMatchingTypes
	{
		matching,
		nonmatching,
		matchAll,
	}

	/// <summary>
	/// Values are indexes into m_AnimLayers; all (-1) makes Layers return every non-null layer.
	/// </summary>
	public enum eAnimLayers
	{
		piece = 0,
		overlay = 1,
		all = -1,
	}

	/// <summary>
	/// ForceNone is never stored by AttemptChangeDieMode; silent destroys the piece at once and
	/// skips collectible counting; burned and collected pick the type of the destroyed event.
	/// </summary>
	public enum eDieModes
	{
		ForceNone,
		normal,
		silent,
		burned,
		collected,
	}

	/// <summary>
	/// none means at rest; fill follows m_Path at a growing speed; swap and fly are timed moves
	/// from m_vFrom to m_vTo.
	/// </summary>
	enum eMotion
	{
		none,
		fill,
		swap,
		fly,
	}

	//---------------------------------------------------------------------------
	// Set by the prefab
	public eMatchingPieceType m_MatchingPieceType = eMatchingPieceType.none;
	public eMatchingTypes m_MatchingType = eMatchingTypes.matching;
	public Color m_FXColor = Color.white;
	public Color m_FXColor2 = Color.white;
	public Color m_BorderColor = Color.blue;
	public eDieModes m_DieMode = eDieModes.normal;
	/// <summary>
	/// Index 0 is the piece layer and 1 the overlay layer, as eAnimLayers numbers them.
	/// </summary>
	public Animation[] m_AnimLayers;
	public Transform m_AnimAttach;
	public bool m_Removable = true;
	/// <summary>
	/// A dropper is never removable and never shuffled.
	/// </summary>
	public bool m_Dropper;
	public bool m_EndRoundTrigger;
	public int m_ExtraTime;
	/// <summary>
	/// Update caps the fill speed at three times this and never moves slower than a quarter of it:
	/// at 9, between 2.25 and 27 units a second.
	/// </summary>
	public float m_FallSpeed = 9f;
	/// <summary>
	/// Added to the fill speed each second: at 30, a piece starting from rest reaches 3 after 0.1
	/// s.
	/// </summary>
	public float m_FallAcceleration = 30f;
	/// <summary>
	/// crDie shrinks the piece to nothing over this many seconds.
	/// </summary>
	public float m_DieTime = 0.2f;

	//---------------------------------------------------------------------------
	// Board state
	public CRPair coordinates { get; set; }
	public BoardSpot boardSpot { get; private set; }
	/// <summary>
	/// Null while the piece is at rest; StopMotion clears it once the piece reaches its own spot,
	/// and SwapTo and Die clear it too.
	/// </summary>
	BoardSpot m_bsMovingTo;
	/// <summary>The spot the piece moves to; at rest, the spot it rests on.</summary>
	public BoardSpot boardSpotMovingTo { get { return m_bsMovingTo != null ? m_bsMovingTo : boardSpot; } private set { m_bsMovingTo = value; } }
	/// <summary>The spot the piece rests on, or null while it moves.</summary>
	public BoardSpot boardSpotNearest { get { return IsMoving ? null : boardSpot; } }

	/// <summary>
	/// Keeps the earlier prefab when the new data carries no piece.
	/// </summary>
	public GameObject prefab { get; private set; }
	/// <summary>
	/// Null when Setup is called with bUseParams false.
	/// </summary>
	public PuzzlePieceSet.WeightedPiece wp { get; private set; }
	public PieceSetData pieceSetData { get; private set; }

	public PuzzleLevelGameRes.PieceSettings pieceSettings { get; private set; }
	public PuzzleLevelGameRes.SpecialPieceSettings specialPieceSettings { get; private set; }

	/// <summary>
	/// Set by RegisterMod and cleared by UnregisterMod or by a replacing special mod; the members
	/// below return null or invalid while it is null.
	/// </summary>
	public PuzzlePieceMod specialPieceLogicMod { get; private set; }
	public SpecialPiece specialPiece { get { return specialPieceLogicMod != null ? specialPieceLogicMod.GetComponent<SpecialPiece>() : null; } }
	public GlobalLogic.SpecialPieceLogic specialPieceLogic { get { return specialPieceLogicMod != null ? specialPieceLogicMod.specialPieceLogic : null; } }
	public PuzzlePieceMod.eTypes specialPieceLogicType { get { return specialPieceLogicMod != null ? specialPieceLogicMod.m_Type : PuzzlePieceMod.eTypes.invalid; } }
	/// <summary>The first mod on the piece that is not its special logic (a sticky, a case...).</summary>
	public PuzzlePieceMod pieceMod
	{
		get
		{
			// Walks the mods in registration order, so the earliest non-logic mod wins.
			foreach (PuzzlePieceMod ppm in m_Mods)
				if (ppm != null && ppm != specialPieceLogicMod)
					return ppm;
			return null;
		}
	}

	public int presetScoreSetID { get; set; }
	public bool scoreCounted { get; set; }
	public bool merged { get; set; }
	/// <summary>
	/// crDie slides the piece to mergeOnDiePosition before shrinking it.
	/// </summary>
	public bool mergeOnDie { get; set; }
	public Vector3 mergeOnDiePosition { get; set; }
	public eMatchingPieceType PieceTypeCreatedOnDestruction { get; set; }
	public PuzzlePieceMod.eTypes PieceModTypeCreatedOnDestruction { get; set; }

	/// <summary>
	/// Raised by AddSplashBonus up to the configured maximum and lowered by ReduceSplashBonus,
	/// never below zero.
	/// </summary>
	public int splashBonus { get; private set; }
	public bool splashBonusFresh { get; set; }
	/// <summary>
	/// True only while crPlaySplashEffect is running.
	/// </summary>
	public bool gettingSplashed { get; private set; }

	public bool IsUsed { get; set; }
	public bool IsHit { get; set; }
	public bool IsQueuedForHit { get; set; }
	/// <summary>
	/// Set once by Die, which returns at once on any later call.
	/// </summary>
	public bool IsDying { get; private set; }
	public bool IsAnimatingTo { get; set; }
	public bool HasBeenAISelected { get; set; }
	public bool DoublerException { get; set; }
	public bool BreakFromCase { get; set; }
	public bool holdFill { get; set; }
	public bool isSelected { get; private set; }
	public bool selectionDisabled { get; private set; }
	public int extraTime { get { return m_ExtraTime; } }
	/// <summary>
	/// StopMotion resets this to zero; Update adds frame time to it until the next StartMotion.
	/// </summary>
	public float m_fTimeSinceWasMoving { get; private set; }
	/// <summary>m_fTimeSinceWasMoving counts (the piece stopped since it last moved).</summary>
	public bool m_bTimeSinceWasMovingUpdate { get; private set; }

	/// <summary>Pieces being pushed aside by crDisplacePiece.</summary>
	public static int m_DisplacingPieces = 0;

	/// <summary>
	/// The mods registered on this piece; DestroyMods walks a copy because it edits this list as it
	/// goes.
	/// </summary>
	List<PuzzlePieceMod> m_Mods = new List<PuzzlePieceMod>();
	/// <summary>
	/// Fetched on first use by GetBuildOnMerge and GetLayered and kept.
	/// </summary>
	PuzzlePieceBuildOnMerge m_BuildOnMerge;
	PuzzlePieceLayered m_Layered;

	// Motion
	eMotion m_eMotion = eMotion.none;
	/// <summary>
	/// Fill waypoints in puzzle-local space, consumed from the front by Update.
	/// </summary>
	List<Vector3> m_Path = new List<Vector3>();
	/// <summary>
	/// StartFillTo resets this to zero, but BoardSpotMovingToSet keeps it, so a redirected falling
	/// piece keeps its speed.
	/// </summary>
	float m_fSpeed;
	Vector3 m_vFrom;
	Vector3 m_vTo;
	/// <summary>
	/// Seconds elapsed in the current swap or fly; m_fMotionLength is the full duration.
	/// </summary>
	float m_fMotionTime;
	float m_fMotionLength;
	/// <summary>
	/// Full turns made over a swap or fly; m_fScaleDelta is the extra scale reached halfway.
	/// </summary>
	int m_nSpins;
	float m_fScaleDelta;
	/// <summary>
	/// The z every board position is given by Pos and UpdateLocation.
	/// </summary>
	float m_fDepth;

	//---------------------------------------------------------------------------
	#region Flags

	public bool IsMoving { get { return m_eMotion != eMotion.none; } }
	public bool IsSpecialPiece { get { return specialPieceLogicMod != null; } }
	public bool HasSPL { get { return specialPieceLogic != null; } }
	public bool isLayered { get { return GetLayered() != null; } }
	public bool IsMatchingType { get { return m_MatchingType != eMatchingTypes.nonmatching && m_MatchingPieceType != eMatchingPieceType.none; } }
	/// <summary>
	/// A colour bomb counts as match-all even when its matching type says matching.
	/// </summary>
	public bool IsMatchAllPiece { get { return m_MatchingType == eMatchingTypes.matchAll || specialPieceLogicType == PuzzlePieceMod.eTypes.ColorBomb; } }
	public bool IsComboPiece { get { return IsSpecialPiece && specialPieceLogicMod.m_Combo; } }
	public bool IsNoCombosPiece { get { return specialPieceSettings != null && specialPieceSettings.m_NoCombos; } }
	/// <summary>A special piece that three of a kind can merge into a super bomb.</summary>
	public bool IsSpecialMergePiece { get { return IsSpecialPiece && IsComboPiece && (specialPieceSettings == null || !specialPieceSettings.m_NoSpecialMerge); } }
	/// <summary>
	/// An encased piece cannot swap unless BreakFromCase is set.
	/// </summary>
	public bool DoesNotSwap { get { return (specialPieceSettings != null && specialPieceSettings.m_DoesNotSwap) || IsEncased; } }
	public bool DoesNotFall { get { return specialPieceSettings != null && specialPieceSettings.m_DoesNotFall; } }
	public bool Attractor { get { return specialPieceSettings != null && specialPieceSettings.m_Attractor; } }
	public bool DestroyOnAdjacentHits { get { return specialPieceSettings != null && specialPieceSettings.m_DestroyOnAdjacentHits; } }
	/// <summary>
	/// True when the setting is on and the piece has no usable build-on-merge part or that part is
	/// not yet full.
	/// </summary>
	public bool IsDestroyOnlyWhenFullyBuilt
	{
		get
		{
			if (specialPieceSettings == null || !specialPieceSettings.m_DestroyOnlyWhenFullyBuilt)
				return false;
			PuzzlePieceBuildOnMerge bom = GetBuildOnMerge();
			return bom == null || !bom.Full();
		}
	}
	public bool IsDropper { get { return m_Dropper; } }
	/// <summary>
	/// BreakFromCase lets a piece on an encased spot act as free.
	/// </summary>
	public bool IsEncased { get { return boardSpot != null && boardSpot.encased && !BreakFromCase; } }
	public bool IsBlocked { get { return boardSpot != null && boardSpot.blocked; } }
	public bool IsRemovable { get { return m_Removable && !IsDropper; } }
	public bool IsAvailable { get { return !IsDying && !IsUsed && gameObject.activeInHierarchy; } }
	public bool IsScrollClipped { get { return boardSpot != null && boardSpot.isScrollClipped; } }
	/// <summary>
	/// Needs a live, still, unhit piece on a spot that is on the board, not custom filled and not
	/// clipped by scrolling.
	/// </summary>
	public bool IsSelectable
	{
		get
		{
			return IsAvailable && !selectionDisabled && !IsMoving && !IsHit && boardSpot != null &&
				!boardSpot.offBoard && !boardSpot.isCustomFilled && !boardSpot.isScrollClipped;
		}
	}
	public bool canShuffle { get { return IsAvailable && !IsMoving && !DoesNotSwap && !DoesNotFall && !IsDropper && boardSpot != null && boardSpot.swappable; } }
	/// <summary>
	/// Any piece with special logic ends the round, whatever m_EndRoundTrigger says.
	/// </summary>
	public bool IsEndRoundTrigger { get { return m_EndRoundTrigger || HasSPL; } }
	public bool IsTriggerOnChainOne { get { return specialPieceSettings != null && specialPieceSettings.m_TapToActivate; } }
	/// <summary>
	/// Special logic that fires straight away on a direct hit, because it has no delayed trigger.
	/// </summary>
	public bool IsDirectHitInstantTrigger { get { return HasSPL && !specialPieceLogic.m_DelayTrigger; } }
	public bool IsDirectHitPostTrigger { get { return HasSPL && specialPieceLogic.m_PostTrigger == GlobalLogic.PostTrigger.direct; } }
	public bool IsChainHitPostTrigger { get { return HasSPL && specialPieceLogic.m_PostTrigger == GlobalLogic.PostTrigger.chain; } }
	public bool IsAboveBelowPostTrigger { get { return HasSPL && specialPieceLogic.m_PostTrigger == GlobalLogic.PostTrigger.aboveBelow; } }
	public bool IsLeftRightPostTrigger { get { return HasSPL && specialPieceLogic.m_PostTrigger == GlobalLogic.PostTrigger.leftRight; } }

	/// <summary>
	/// Falls back to the first animation layer's transform, then to the piece's own transform.
	/// </summary>
	public Transform animAttach
	{
		get
		{
			if (m_AnimAttach != null)
				return m_AnimAttach;
			Animation a = GetAnimLayer(0);
			return a != null ? a.transform : transform;
		}
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Setup

	void OnDisable()
	{
		// A disabled piece stops counting as moving but stays where it is drawn.
		SetNotMoving();
	}

	/// <summary>Stops the motion without snapping (the piece is leaving the board).</summary>
	void SetNotMoving()
	{
		if (m_eMotion == eMotion.none)
			return;
		m_eMotion = eMotion.none;
		if (Puzzle.get != null)
			Puzzle.get.PieceStoppedMoving(this);
	}

	/// <summary>
	/// Tells the puzzle to drop the piece, also covering pieces destroyed without Die.
	/// </summary>
	void OnDestroy()
	{
		if (Puzzle.get != null)
			Puzzle.get.RemovePiece(this);
	}

	/// <summary>Places a new piece straight onto crTarget.</summary>
	public void Setup(BoardModsAndPiece bmp, CRPair crTarget, float fDepth)
	{
		// The inner Setup sets m_fDepth from the puzzle, so the given depth must be stored after
		// it.
		Setup(bmp, true);
		m_fDepth = fDepth;
		AttachTo(Puzzle.get.GetBoardSpot(crTarget), crTarget);
		UpdateLocation();
	}

	/// <summary>
	/// Takes the piece data; a piece made for the post-round fill passes false and carries no
	/// weighted-piece parameters.
	/// </summary>
	public void Setup(BoardModsAndPiece bmp, bool bUseParams)
	{
		Puzzle puzzle = Puzzle.get;
		PuzzlePiece ppPrefab = bmp != null ? bmp.puzzlePiece : null;
		prefab = (ppPrefab != null) ? ppPrefab.gameObject : prefab;
		wp = (bmp != null && bUseParams) ? bmp.wp : null;
		pieceSetData = (bmp != null) ? bmp.pieceSetData : null;
		m_fDepth = puzzle.GetPieceDepth();

		// Settings given earlier through SetPieceSettings are kept; only a piece without any gets
		// the defaults for its colour type.
		if (pieceSettings == null)
			SetPieceSettings(puzzle.puzzleLevelGameRes.m_PieceInfo.GetSettings(m_MatchingPieceType, PuzzlePieceMod.eTypes.NONE));
		// Colours from the level's type settings replace the prefab's own.
		PuzzleLevelGameRes.PieceTypeSettings pts = puzzle.puzzleLevelGameRes.m_PieceInfo.GetTypeSettings(m_MatchingPieceType);
		if (pts != null)
		{
			m_FXColor = pts.m_FXColor;
			m_FXColor2 = pts.m_FXColor2;
			m_BorderColor = pts.m_BorderColor;
		}

		// Mods already on the prefab (a special piece built into it) become this piece's mods.
		foreach (PuzzlePieceMod ppm in GetComponentsInChildren<PuzzlePieceMod>(true))
			RegisterMod(ppm);

		// The piece joins the puzzle only after its mods are in place, and the created event comes
		// last.
		puzzle.AddPiece(this);
		ZEventSystem.Raise(new PuzzlePieceCreated(this));
	}

	/// <summary>Puts an existing piece onto cr (a reward piece taking another's place).</summary>
	public void Setup(CRPair cr, float fDepth)
	{
		// Keeps the piece's settings and mods; it only moves the piece and adds it to the puzzle.
		m_fDepth = fDepth;
		Puzzle.get.AddPiece(this);
		AttachTo(Puzzle.get.GetBoardSpot(cr), cr);
		UpdateLocation();
	}

	public void SetPieceSettings(PuzzleLevelGameRes.PieceSettings ps)
	{
		pieceSettings = ps;
	}

	public void SetSpecialPieceSettings(PuzzleLevelGameRes.SpecialPieceSettings sps)
	{
		specialPieceSettings = sps;
		// A matching setting leaves the current type alone, so an earlier matchAll or nonmatching
		// stays.
		if (sps != null && sps.m_MatchingType != eMatchingTypes.matching)
			m_MatchingType = sps.m_MatchingType;
	}

	/// <summary>Builds a mod prefab onto the piece; a special mod becomes the piece's logic.</summary>
	public GameObject AttachSpecialPiece(GameObject modPrefab)
	{
		if (modPrefab == null)
			return null;
		GameObject go = Prefabber.Build(modPrefab, transform, true, false);
		go.transform.localPosition = Vector3.zero;
		PuzzlePieceMod ppm = go.GetComponent<PuzzlePieceMod>();
		if (ppm != null)
		{
			// Only a mod that carries logic replaces the existing special logic mod.
			if (ppm.specialPieceLogic != null && specialPieceLogicMod != null && specialPieceLogicMod != ppm)
			{
				// One special logic a piece: the new one replaces the old.
				PuzzlePieceMod old = specialPieceLogicMod;
				m_Mods.Remove(old);
				specialPieceLogicMod = null;
				ZDestroy.Destroy(old.gameObject);
			}
			RegisterMod(ppm);
		}
		return go;
	}

	void RegisterMod(PuzzlePieceMod ppm)
	{
		// A mod already in the list is ignored, so registering twice has no effect.
		if (ppm == null || m_Mods.Contains(ppm))
			return;
		m_Mods.Add(ppm);
		ppm.SetPuzzlePiece(this);
		// The last special mod registered becomes the piece's logic, and its settings are looked
		// up by its type.
		if (ppm.specialPieceLogic != null || ppm.IsSpecialType)
		{
			specialPieceLogicMod = ppm;
			SetSpecialPieceSettings(Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(ppm.m_Type));
			PuzzlePieceBuildOnMerge bom = GetBuildOnMerge();
			// The build-on-merge part is switched on only when the special settings ask for it.
			if (bom != null && specialPieceSettings != null && specialPieceSettings.m_BuildOnMerge)
			{
				bom.Use(true);
				bom.SetType(ppm.m_Type);
				bom.SetBuildOnAnyHit(specialPieceSettings.m_BuildOnAnyHit);
			}
			PuzzlePieceLayered ppl = GetLayered();
			if (ppl != null && specialPieceSettings != null && specialPieceSettings.m_Layered)
			{
				ppl.SetType(ppm.m_Type);
				ppl.Setup(0);
			}
			SpecialPiece sp = ppm.GetComponent<SpecialPiece>();
			if (sp != null)
				sp.SetPuzzlePiece(this);
		}
	}

	/// <summary>Takes a mod kept by the spot (see BoardSpot.ApplyStickies).</summary>
	public void AdoptMod(PuzzlePieceMod ppm)
	{
		RegisterMod(ppm);
	}

	public void UnregisterMod(PuzzlePieceMod ppm)
	{
		m_Mods.Remove(ppm);
		if (ppm == specialPieceLogicMod)
			specialPieceLogicMod = null;
	}

	public List<PuzzlePieceMod> mods { get { return m_Mods; } }

	/// <summary>Removes the mods of the given types (the doggy bag clears bonus mods).</summary>
	public void DestroyMods(HashSet<PuzzlePieceMod.eTypes> types)
	{
		foreach (PuzzlePieceMod ppm in m_Mods.ToArray())
		{
			if (ppm != null && types.Contains(ppm.m_Type))
			{
				UnregisterMod(ppm);
				// A mod living on the piece's own GameObject is only unregistered, since
				// destroying its object would destroy the piece.
				if (ppm.gameObject != gameObject)
					ZDestroy.Destroy(ppm.gameObject);
			}
		}
	}

	public PuzzlePieceBuildOnMerge GetBuildOnMerge()
	{
		if (m_BuildOnMerge == null)
			m_BuildOnMerge = GetComponent<PuzzlePieceBuildOnMerge>();
		// Returns null while the settings do not enable build-on-merge, even when the component
		// exists.
		if (m_BuildOnMerge == null || specialPieceSettings == null || !specialPieceSettings.m_BuildOnMerge)
			return null;
		return m_BuildOnMerge;
	}

	public PuzzlePieceLayered GetLayered()
	{
		if (m_Layered == null)
			m_Layered = GetComponent<PuzzlePieceLayered>();
		if (m_Layered == null || specialPieceSettings == null || !specialPieceSettings.m_Layered)
			return null;
		return m_Layered;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Board placement

	void AttachTo(BoardSpot bs, CRPair cr)
	{
		// Releases the old spot first, so a piece is never registered on two spots.
		Detach();
		coordinates = cr;
		boardSpot = bs;
		if (bs != null)
		{
			bs.puzzlePiece = this;
			bs.AddPieceOnBoardspot(this);
		}
	}

	void Detach()
	{
		if (boardSpot != null)
		{
			boardSpot.RemovePieceOnBoardspot(this);
			// Clears the spot only if it still points here: in MultiSwapTo, a first takes b's
			// spot, and when b then detaches from its old spot that spot already holds a, so a
			// stays.
			if (boardSpot.puzzlePiece == this)
				boardSpot.puzzlePiece = null;
		}
		boardSpot = null;
	}

	/// <summary>Moves the piece to cr on the board only; the drawing follows with SwapToCR or FlyToCR.</summary>
	public void SwapTo(CRPair cr)
	{
		AttachTo(Puzzle.get.GetBoardSpot(cr), cr);
		// Null makes boardSpotMovingTo fall back to the new boardSpot.
		boardSpotMovingTo = null;
	}

	/// <summary>Swaps the board places of two pieces.</summary>
	public static void MultiSwapTo(PuzzlePiece a, PuzzlePiece b)
	{
		MultiSwapTo(a, b.coordinates, b, a.coordinates);
	}

	public static void MultiSwapTo(PuzzlePiece a, CRPair crA, PuzzlePiece b, CRPair crB)
	{
		Puzzle puzzle = Puzzle.get;
		// Both moves happen inside the multi-swap bracket, and the update events are raised only
		// after both pieces are placed.
		puzzle.SetMultiSwap(true);
		a.SwapTo(crA);
		b.SwapTo(crB);
		puzzle.SetMultiSwap(false);
		ZEventSystem.Raise(new PuzzlePieceUpdated(a));
		ZEventSystem.Raise(new PuzzlePieceUpdated(b));
	}

	/// <summary>Reads the board place back from where the piece is drawn.</summary>
	public void SetCRFromLocal()
	{
		// Takes the cell under the drawn position, so the piece must be drawn where it belongs.
		CRPair cr = Puzzle.get.LocalPosToCR((Vector2)transform.localPosition);
		AttachTo(Puzzle.get.GetBoardSpot(cr), cr);
	}

	/// <summary>Snaps the drawing to the piece's board place.</summary>
	public void UpdateLocation()
	{
		// Stops any motion first, so Update does not move the piece away again.
		StopMotion();
		Vector3 v = Puzzle.get.CalcPos(coordinates);
		v.z = m_fDepth;
		transform.localPosition = v;
	}

	/// <summary>Starts the piece falling into bsTarget, which it belongs to from now on.</summary>
	public void StartFillTo(BoardSpot bsTarget)
	{
		if (bsTarget == null)
			return;
		Puzzle puzzle = Puzzle.get;
		// A piece with no spot yet is new and has to be placed above the board before it falls.
		bool bNew = boardSpot == null;
		AttachTo(bsTarget, bsTarget.coordinates);
		boardSpotMovingTo = bsTarget;

		m_Path.Clear();
		FillTrace ft = bsTarget.fillTrace;
		if (bNew)
		{
			// A new piece starts one cell above its entry spot.
			BoardSpot bsEntry = (ft != null && ft.bsEntry != null) ? ft.bsEntry : bsTarget;
			// One cell above the entry spot: a piece entering at column 3, row 0 starts at the
			// position of row 0 plus CRPair.up.
			Vector3 vStart = puzzle.CalcPos(bsEntry.coordinates + CRPair.up);
			vStart.z = m_fDepth;
			transform.localPosition = vStart;
			bsEntry.OnPieceSpawned(this);
		}
		// The trace is followed when it belongs to this piece or when the piece is new; otherwise
		// the piece goes straight to the target.
		if (ft != null && ft.puzzlePiece == this || (ft != null && bNew))
		{
			foreach (FillTrace.Step step in ft.steps)
			{
				// Steps on the target are skipped here because the target is always added last.
				if (step.bs != null && step.bs != bsTarget)
					m_Path.Add(Pos(step.bs.coordinates));
			}
		}
		m_Path.Add(Pos(bsTarget.coordinates));
		// The fall starts from rest, so the first frames move at the quarter-speed floor.
		m_fSpeed = 0f;
		StartMotion(eMotion.fill);
	}

	/// <summary>Sends the piece on to another spot while it keeps falling.</summary>
	public void BoardSpotMovingToSet(BoardSpot bs)
	{
		AttachTo(bs, bs.coordinates);
		boardSpotMovingTo = bs;
		m_Path.Clear();
		// A single waypoint: the piece goes straight from where it is to the new spot.
		m_Path.Add(Pos(bs.coordinates));
		StartMotion(eMotion.fill);
	}

	/// <summary>Before a new fill, a piece that arrived drops its old destination.</summary>
	public void FillReEvaluateFillTrace()
	{
		if (!IsMoving)
			boardSpotMovingTo = null;
	}

	/// <summary>Animates a swap to the piece's (new) board place; bHalfway stops in the middle.</summary>
	public void SwapToCR(bool bInstant, float fTime, int nSpins, bool bInFront, float fScaleDelta, bool bHalfway)
	{
		// The instant branch below ignores bInFront and bHalfway and snaps straight to the board
		// position.
		Vector3 vTarget = Pos(coordinates);
		if (bInFront)
			vTarget.z -= 0.1f;
		// Stops halfway between the drawn and target positions: from x 0 towards x 1 it stops at x
		// 0.5.
		if (bHalfway)
			vTarget = Vector3.Lerp(transform.localPosition, vTarget, 0.5f);
		if (bInstant || fTime <= 0f)
		{
			transform.localPosition = Pos(coordinates);
			return;
		}
		m_nSpins = nSpins;
		m_fScaleDelta = fScaleDelta;
		StartTimedMotion(eMotion.swap, vTarget, fTime);
	}

	/// <summary>Flies to the piece's board place (after a shuffle).</summary>
	public void FlyToCR(bool bArc)
	{
		m_nSpins = bArc ? 1 : 0;
		m_fScaleDelta = bArc ? 0.2f : 0f;
		// An arc makes one full turn and bulges to scale 1.2 at the midpoint.
		StartTimedMotion(eMotion.fly, Pos(coordinates), 0.5f);
	}

	/// <summary>Pushes the piece to its board place (a climber moving pieces up).</summary>
	public void PushToCR()
	{
		m_nSpins = 0;
		m_fScaleDelta = 0f;
		StartTimedMotion(eMotion.fly, Pos(coordinates), 0.3f);
	}

	Vector3 Pos(CRPair cr)
	{
		Vector3 v = Puzzle.get.CalcPos(cr);
		v.z = m_fDepth;
		return v;
	}

	void StartTimedMotion(eMotion e, Vector3 vTarget, float fTime)
	{
		m_vFrom = transform.localPosition;
		m_vTo = vTarget;
		m_fMotionTime = 0f;
		// The 0.01 s floor keeps Update from dividing by zero.
		m_fMotionLength = Mathf.Max(0.01f, fTime);
		StartMotion(e);
	}

	void StartMotion(eMotion e)
	{
		// Notifies the puzzle and raises the start event only on leaving rest; going from fill
		// straight to swap raises nothing new.
		bool bWasMoving = IsMoving;
		m_eMotion = e;
		if (!bWasMoving)
		{
			m_bTimeSinceWasMovingUpdate = false;
			Puzzle.get.PieceStartedMoving(this);
			ZEventSystem.Raise(new PuzzlePieceMotionEvent(this, PuzzlePieceMotionEvent.types.startMoving));
		}
	}

	void StopMotion()
	{
		if (!IsMoving)
			return;
		m_eMotion = eMotion.none;
		m_fTimeSinceWasMoving = 0f;
		m_bTimeSinceWasMovingUpdate = true;
		// Clears the scale and rotation a swap or fly arc leaves behind.
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
		if (boardSpotMovingTo == boardSpot)
			boardSpotMovingTo = null;
		Puzzle.get.PieceStoppedMoving(this);
		ZEventSystem.Raise(new PuzzlePieceMotionEvent(this, PuzzlePieceMotionEvent.types.stopMoving));
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (m_bTimeSinceWasMovingUpdate)
			m_fTimeSinceWasMoving += dt;
		switch (m_eMotion)
		{
		case eMotion.fill:
			// A held fill freezes in place but still counts as moving.
			if (holdFill)
				break;
			m_fSpeed = Mathf.Min(m_fSpeed + m_FallAcceleration * dt, m_FallSpeed * 3f);
			float fStep = Mathf.Max(m_fSpeed, m_FallSpeed * 0.25f) * dt;
			// One frame's step can pass several waypoints: with a step of 0.5 and the next
			// waypoint 0.3 away, the piece reaches it and goes 0.2 towards the one after.
			while (fStep > 0f && m_Path.Count > 0)
			{
				Vector3 vPos = transform.localPosition;
				Vector3 vNext = m_Path[0];
				float fDist = Vector3.Distance(vPos, vNext);
				if (fDist <= fStep)
				{
					transform.localPosition = vNext;
					m_Path.RemoveAt(0);
					fStep -= fDist;
				}
				else
				{
					transform.localPosition = vPos + (vNext - vPos) * (fStep / fDist);
					fStep = 0f;
				}
			}
			// Arrival raises a bounce event with the final fall speed and a downward direction.
			if (m_Path.Count == 0)
			{
				StopMotion();
				ZEventSystem.Raise(new PuzzlePieceMotionEvent(this, PuzzlePieceMotionEvent.types.bounceUpdate, m_fSpeed, Vector3.down));
			}
			break;
		case eMotion.swap:
		case eMotion.fly:
			m_fMotionTime += dt;
			float t = Mathf.Clamp01(m_fMotionTime / m_fMotionLength);
			transform.localPosition = Vector3.Lerp(m_vFrom, m_vTo, MathExt.Ease.InOutQuad(t));
			// The sine peaks at t 0.5, so the scale bulge is largest halfway and back to 1 at the
			// end.
			float fArc = Mathf.Sin(t * Mathf.PI);
			transform.localScale = Vector3.one * (1f + m_fScaleDelta * fArc);
			// The rotation reaches a whole number of turns at t 1, matching the identity
			// StopMotion sets.
			transform.localRotation = Quaternion.Euler(0f, 0f, 360f * m_nSpins * t);
			if (t >= 1f)
				StopMotion();
			break;
		}
	}

	/// <summary>Pushes a special piece onto the nearest plain piece's spot, swapping the two.</summary>
	public static IEnumerator crDisplacePiece(PuzzlePiece pp, List<BoardSpot> excluded)
	{
		if (pp == null || pp.boardSpot == null)
			yield break;
		// Shared by every piece: it counts displacements in progress until each coroutine reaches
		// its end.
		m_DisplacingPieces++;
		Puzzle puzzle = Puzzle.get;
		BoardSpot bsBest = null;
		int nBest = int.MaxValue;
		foreach (BoardSpot bs in puzzle.board)
		{
			if (bs.offBoard || bs.isCustomFilled || (excluded != null && excluded.Contains(bs)))
				continue;
			PuzzlePiece other = bs.puzzlePiece;
			// Only plain, live pieces at rest on playable spots are candidates.
			if (other == null || other.IsSpecialPiece || !other.IsAvailable || other.IsMoving)
				continue;
			// The smallest pathDist wins; on a tie the first spot in board order is kept.
			int nDist = (bs.coordinates - pp.coordinates).pathDist;
			if (nDist < nBest)
			{
				nBest = nDist;
				bsBest = bs;
			}
		}
		if (bsBest != null)
		{
			PuzzlePiece other = bsBest.puzzlePiece;
			// The two swap places, the plain piece dies on its new spot and the special piece
			// flies onto the old one.
			MultiSwapTo(pp, other);
			other.Die();
			pp.FlyToCR(true);
			// Waits until the fly ends or the piece is destroyed.
			while (pp != null && pp.IsMoving)
				yield return null;
		}
		else
		{
			// With no candidate anywhere, the special piece itself dies.
			pp.Die();
		}
		m_DisplacingPieces--;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Selection, hints and effects

	public void Selected(bool bSelected)
	{
		isSelected = bSelected;
		transform.localScale = bSelected ? Vector3.one * 1.1f : Vector3.one;
	}

	public void DisableSelection(bool bDisable)
	{
		selectionDisabled = bDisable;
	}

	public void MainHint(bool bOn, CRPair crDir)
	{
		PuzzleLevelGameRes.HintSettings hs = Puzzle.get.puzzleLevelGameRes.m_HintSettings;
		if (!bOn)
		{
			StopAllAnims(eAnimLayers.piece);
			return;
		}
		// The subtle clip is used when crDir is none of the four directions.
		AnimationClip clip = hs.m_SubtleHintAnimClip;
		switch (crDir.Relative())
		{
		case CRPair.eRelatives.left: clip = hs.m_MainHintAnimClipLeft; break;
		case CRPair.eRelatives.right: clip = hs.m_MainHintAnimClipRight; break;
		case CRPair.eRelatives.top: clip = hs.m_MainHintAnimClipUp; break;
		case CRPair.eRelatives.bottom: clip = hs.m_MainHintAnimClipDown; break;
		}
		PlayAnim(clip, true, eAnimLayers.piece);
	}

	public void SubtleHint(bool bOn)
	{
		if (bOn)
			PlayAnim(Puzzle.get.puzzleLevelGameRes.m_HintSettings.m_SubtleHintAnimClip, true, eAnimLayers.piece);
		else
			StopAllAnims(eAnimLayers.piece);
	}

	public Animation GetAnimLayer(int n)
	{
		// Returns null for an out-of-range index or when no layers are set.
		if (m_AnimLayers == null || n < 0 || n >= m_AnimLayers.Length)
			return null;
		return m_AnimLayers[n];
	}

	public void PlayAnim(AnimationClip clip, bool bRewind, eAnimLayers eLayer)
	{
		if (clip == null)
			return;
		foreach (Animation a in Layers(eLayer))
		{
			// The clip is added under its own name on every play, and a rewind restarts it from
			// the beginning.
			a.AddClip(clip, clip.name);
			if (bRewind)
				a.Rewind(clip.name);
			a.Play(clip.name);
		}
	}

	public void StopAllAnims(eAnimLayers eLayer)
	{
		foreach (Animation a in Layers(eLayer))
			a.Stop();
	}

	IEnumerable<Animation> Layers(eAnimLayers eLayer)
	{
		if (m_AnimLayers == null)
			yield break;
		for (int i = 0; i < m_AnimLayers.Length; i++)
		{
			// A single layer is picked when its index matches the enum value.
			if (m_AnimLayers[i] != null && (eLayer == eAnimLayers.all || (int)eLayer == i))
				yield return m_AnimLayers[i];
		}
	}

	/// <summary>A post trigger fired on the piece; blockers that react to neighbours take a hit.</summary>
	public void Triggered()
	{
		// A piece with special logic marks it triggered; a blocker that reacts to neighbours takes
		// a hit on its own spot instead.
		if (specialPieceLogicMod != null)
			specialPieceLogicMod.SetTriggered();
		else if (DestroyOnAdjacentHits && boardSpot != null)
			Puzzle.get.HitBoardSpot(boardSpot, new Puzzle.HitInfo(0, null, 0f, true));
	}

	public void AttemptChangeDieMode(eDieModes eMode)
	{
		// A silent death (the piece already plays its own exit) is kept.
		if (eMode != eDieModes.ForceNone && m_DieMode != eDieModes.silent)
			m_DieMode = eMode;
	}

	public void AddSplashBonus(BoardSpot bsFrom, int nBonus, bool bUseGFX)
	{
		int nMax = Puzzle.get.splashBonusConfig.m_MaxBonus;
		// A negative maximum counts as zero. With a bonus of 2, adding 3 under a maximum of 4
		// gives 4; once at 4, the call returns without marking the bonus fresh.
		int nNew = Mathf.Min(splashBonus + nBonus, Mathf.Max(nMax, 0));
		if (nNew <= splashBonus)
			return;
		splashBonus = nNew;
		splashBonusFresh = true;
		if (bUseGFX && bsFrom != null)
		{
			GameObject goSplash = Puzzle.get.puzzleLevelGameRes.m_SplashBonusSettings.m_SplashPrefab;
			if (goSplash != null)
				StartCoroutine(crPlaySplashEffect(bsFrom.localPosition, AnimateToTargetEvent.eAnimType.BubbleToPuzzlePiece, goSplash, m_FXColor));
		}
	}

	public void ReduceSplashBonus(int nDrop)
	{
		splashBonus = Mathf.Max(0, splashBonus - nDrop);
	}

	/// <summary>A reused special piece spends one splash bonus.</summary>
	public void ReduceBoardSpotBonus(int nDrop)
	{
		ReduceSplashBonus(nDrop);
		// Once the bonus is spent, the doubler exception is cleared.
		if (splashBonus <= 0)
			DoublerException = false;
	}

	/// <summary>Flies a splash from vLocalFrom (puzzle space) into this piece.</summary>
	public IEnumerator crPlaySplashEffect(Vector3 vLocalFrom, AnimateToTargetEvent.eAnimType eAnimType, GameObject goPrefab, Color color)
	{
		gettingSplashed = true;
		if (goPrefab != null)
		{
			Puzzle puzzle = Puzzle.get;
			GameObject splash = Prefabber.Build(goPrefab, puzzle.transform, true);
			splash.transform.localPosition = vLocalFrom;
			FxTintColor fxTint = splash.GetComponent<FxTintColor>();
			if (fxTint != null)
				fxTint.SetColorDirect(color);
			// Waits for the splash to reach the piece before gettingSplashed goes false.
			yield return StartCoroutine(UIGlobal.instance.crAnimateToTarget(new AnimateToTargetEvent(splash, splash.transform, transform, puzzle.transform, eAnimType, false, false), true));
		}
		gettingSplashed = false;
	}

	#endregion

	//---------------------------------------------------------------------------
	#region Death

	/// <summary>
	/// Takes the piece off the board and plays its death. bReplace: another piece takes the spot at
	/// once, so no fill is requested and no collection counts.
	/// </summary>
	public void Die(bool bReplace = false, PuzzlePieceMod.DestList destList = null)
	{
		if (IsDying)
			return;
		IsDying = true;
		Puzzle puzzle = Puzzle.get;
		BoardSpot bs = boardSpot;

		// A replacement outranks the die mode when picking the event type.
		PuzzlePieceDestroyed.types eType = PuzzlePieceDestroyed.types.normal;
		if (bReplace) eType = PuzzlePieceDestroyed.types.replaced;
		else if (m_DieMode == eDieModes.burned) eType = PuzzlePieceDestroyed.types.burned;
		else if (m_DieMode == eDieModes.collected) eType = PuzzlePieceDestroyed.types.collected;

		// Replaced and silent deaths are not counted by the collectible manager.
		if (!bReplace && puzzle != null && puzzle.puzzleLevelData != null && m_DieMode != eDieModes.silent)
			puzzle.puzzleLevelData.collectibleManager.OnPieceDestroyed(this, bs);
		ZEventSystem.Raise(new PuzzlePieceDestroyed(this, eType));

		if (specialPieceLogicMod != null && puzzle != null)
		{
			SpecialPiece sp = specialPiece;
			if (sp != null)
				puzzle.MatchThree_RemovePendingSpecialPiece(sp);
		}

		// The spot is released before the puzzle drops the piece and asks for a fill.
		Detach();
		boardSpotMovingTo = null;
		SetNotMoving();
		if (puzzle != null)
			puzzle.RemovePiece(this);

		if (!bReplace && puzzle != null)
			puzzle.MatchThree_RequestFill();

		// Silent, replaced or inactive pieces are destroyed at once, since a coroutine cannot run
		// on an inactive object.
		if (m_DieMode == eDieModes.silent || bReplace || !gameObject.activeInHierarchy)
		{
			ZDestroy.Destroy(gameObject);
			return;
		}
		StartCoroutine(crDie());
	}

	IEnumerator crDie()
	{
		if (mergeOnDie)
		{
			Vector3 vFrom = transform.localPosition;
			Vector3 vTo = mergeOnDiePosition;
			// Keeps the piece's own depth while it slides to the merge point.
			vTo.z = vFrom.z;
			float fTime = 0f;
			// The merge slide lasts at least 0.05 s.
			float fLength = Mathf.Max(0.05f, Puzzle.get.puzzleLevelGameRes.m_DestroyBlockSettings.m_MergePiecesTime);
			while (fTime < fLength)
			{
				fTime += Time.deltaTime;
				transform.localPosition = Vector3.Lerp(vFrom, vTo, fTime / fLength);
				yield return null;
			}
		}
		else if (Puzzle.get != null && Puzzle.get.m_NormalDieAnim != null)
		{
			PlayAnim(Puzzle.get.m_NormalDieAnim, true, eAnimLayers.all);
		}
		float fDie = m_DieTime;
		while (fDie > 0f)
		{
			fDie -= Time.deltaTime;
			// The scale follows the time left: with m_DieTime 0.2, after 0.1 s the scale is 0.5.
			transform.localScale = Vector3.one * Mathf.Clamp01(fDie / Mathf.Max(0.01f, m_DieTime));
			yield return null;
		}
		ZDestroy.Destroy(gameObject);
	}

	#endregion
}
