using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

// Ref1-3 = GenericLevel.cs, Move Phase-1.ppt, Lane & Path levels
public partial class Puzzle : MonoBehaviour
{
	// Generic puzzle logic event handlers

    void MatchThree_CalcTouchInfo(PuzzlePiece pTest, PuzzlePiece pFirst, out STouchInfo pTouchInfo)
    {
		// Every path leaves pTouchInfo set; an unselectable or null test piece leaves all four
		// flags false.
		pTouchInfo = new STouchInfo(false, false, false, false);
		if (pTest == null || !pTest.IsSelectable) return;
		// With no first piece, the same piece, a non-adjacent piece or a diagonal neighbour, the
		// touch starts a new selection rather than forming a move.
		if (pFirst == null) 
		{
			pTouchInfo.m_bValidPiece = true;
			pTouchInfo.m_bFirst = true;
			return;
		}
		if (pTest == pFirst) 
		{
			pTouchInfo.m_bValidPiece = true;
			pTouchInfo.m_bFirst = true;
			return;
		}

		if (!pTest.coordinates.IsAdjacent(pFirst.coordinates))
		{
			pTouchInfo.m_bValidPiece = true;
			pTouchInfo.m_bFirst = true;
			return;
		}
		if (pTest.coordinates.IsOnDiagonal(pFirst.coordinates))
		{
			pTouchInfo.m_bValidPiece = true;
			pTouchInfo.m_bFirst = true;
			return;
		}
		pTouchInfo.m_bValidPiece = true;

		// && binds tighter than ||, so a merge needs a match-all piece on either side or combo
		// pieces on both sides, and in every case neither piece may be marked no-combos.
		bool bCombo = (pTest.IsMatchAllPiece || pFirst.IsMatchAllPiece || pTest.IsComboPiece && pFirst.IsComboPiece) && !pTest.IsNoCombosPiece && !pFirst.IsNoCombosPiece;
		if (bCombo) 
		{
			PuzzlePiece.eMatchingTypes eMT1 = pTest.m_MatchingType;
			PuzzlePiece.eMatchingTypes eMT2 = pFirst.m_MatchingType;
			// A nonmatching piece on either side stops this from being a merge; the code then
			// falls through to the ordinary swap rules below.
			if (eMT1 != PuzzlePiece.eMatchingTypes.nonmatching && 
				eMT2 != PuzzlePiece.eMatchingTypes.nonmatching) 
			{
				pTouchInfo.m_bValidMove = true;
				pTouchInfo.m_bMergeMove = true;
				return;
			}
		}

		// With free chaining any adjacent, non-diagonal pair is accepted without asking the board
		// analyzer.
		if (freeChaining)
		{
			pTouchInfo.m_bValidMove = true;
			return;
		}

		MatchThree.CBoardAnalyzer oBA = MatchThree_GetBoardAnalyzer();
		pTouchInfo.m_bValidMove = oBA.HasMove(pFirst.coordinates, pTest.coordinates, null);
	}

	private void InvalidMove()
	{
		// The count is pre-incremented, so with m_FailedInputToFTUE of 3 the tutorial starts on
		// the third failed input.
		if (++m_nFailedInputCount >= m_FailedInputToFTUE && !m_ShownFailedInputFTUE &&
			!activeFTUE && isFTUE)
		{
			StartCoroutine(crFTUE(m_FailedInputFTUE));
			m_ShownFailedInputFTUE = true;
		}
	}

	IEnumerator MatchThree_crFinishMove()
    {
        // Ref1 - On the first move this runs twice, not sure why, so just bail if
        // the move is already being processed.
        if (m_bFinishingMove || m_PowerupInProgress)
            yield break;

		// Set before any yield so a second concurrent run exits at the guard above; it is cleared
		// only after input and hints are re-enabled.
		m_bFinishingMove = true;

		m_holdSelectEffectInstance.Destroy();
		HoldInput(m_GameHold);

		if (selectedList.qualifyingChain) // only valid moves count as far as hints are concerned
		{
			bool bMoveMatchesHint = hintManager.DoesMoveMatchHint(selectedList.first.boardSpot, selectedList.last.boardSpot);
			if (bMoveMatchesHint)
			{
				movesEvent.IncMoveWithHint();
			}
		}
		// All the requirements of the level include complete, starscore, chain length, combos
		moveCompleteEvent = new PuzzleMoveCompleteEvent(selectedList.Count, selectedList.qualifyingChain, m_pBoardAnalyzer.potentialMatchCount);

		// Ref1 - at this point the pieces have swapped, but not refilled - crucial this is BEFORE prep new move!
        destructionRound++;	// always increment so destroyed floats work correctly
        yield return StartCoroutine(MatchThree_crHandleMoveComplete());

		// Ref1 - now that everything is finished we can prepare for the next move by enabling pieces and disabling
		// pieces that are not part of the new move
		selectedList.Clear();

        // The board is refilled only if the move changed something: score, queued work, pending
        // special pieces or hit spots. A move that did nothing skips straight to re-enabling
        // input.
        if ( moveCompleteEvent.moveTotalScore > 0 || 
             m_PostMoveQueue.Count > 0 || 
             m_pPendingPieces.Count > 0 || 
             m_pPostCascadePendingPieces.Count > 0 ||
             m_bSpotsHit)
        {
            hintManager.ClearAndDisableHints(); // before we refill the board, this should nuke any visible hints worked out from the old board
            MatchThree_RemoveBestPathHighlight();

            // Filling runs on both sides of crPreEnableNextMove, since preparing the next move can
            // leave spots that need a second fill.
            yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));
            yield return StartCoroutine(crPreEnableNextMove());
            yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));
			MatchThree_RefreshBestPathFollowerPaths();
			// Attempt to shuffle after refill.
			yield return StartCoroutine(crCheckShuffle(false));
            // The TryDestroyPies event can resolve the failure condition while not clearing moveCompleteEvent.matchTotalScore
            MatchThree_TryResetPies();

			// Raised only after refill and shuffle so listeners see the settled board.
			ZEventSystem.Raise(moveCompleteEvent);
            if (m_pBossManager != null )
            {
                while (!m_pBossManager.IsMoveDone())
                    yield return null;
            }
			BuildPotentialMoves(3);
        }

		// Cleared before CheckRoundOver so nothing after this point reads the finished move's
		// event.
		moveCompleteEvent = null;
		CheckRoundOver();
        
        if (!roundSuspended)
		    EnableInput(m_GameHold);

		// Hints start to play again on finish
		hintManager.EnableHintStart(true);
		hintManager.EnableOrderReminderStart(true);

		m_bFinishingMove = false;
        if (m_puzzleHints != null)
        {
            yield return StartCoroutine(m_puzzleHints.crPlayHints());
        }

        // AI processing sometimes runs a long time.  This forces all the AI monsters to be cleaned
        // up during the time the user cannot move.
		System.GC.Collect();
    }

	IEnumerator MatchThree_crHandleMoveComplete()
	{
		// Tap triggered
		if ( moveCompleteEvent.chainLength == 1)
		{
			PuzzlePiece ppPiece = selectedList.first;
			PuzzlePieceMod ppm = ppPiece.specialPieceLogicMod;
			if ( ppm != null )
			{
				PuzzlePieceMod.eTypes eType = ppm.m_Type;

				PuzzleLevelGameRes.SpecialPieceSettings pieceSettings = puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(eType);
				if (pieceSettings != null && pieceSettings.m_TapToActivate )
				{
					yield return StartCoroutine(MatchThree_crExecuteTapTrigger(ppPiece));
				}
			}
		}
		// Swap triggered combos
		else if (moveCompleteEvent.chainQualified)
		{
			float fTime = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapTime;
			float fScaleDelta = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapScale;
			int nSpins = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapSpins;

			if (selectedList != null && selectedList.Count == 2)
			{
				PuzzlePiece oFrom = selectedList.first;
				PuzzlePiece oTo = selectedList.last;
				CRPair oFromCoord = oFrom.coordinates;
				CRPair oToCoord = oTo.coordinates;

				// Reached only for a qualifying two-piece chain whose last touch was not a valid
				// move, so the pieces swap out and straight back and the move is not counted.
				if (!m_pLastTouchInfo.m_bValidMove)	// this is currently our only move - ie, 2-piece combo, range 1, duh!
				{
					selectedList.Clear();
					ZEventSystem.Raise( new PieceSelectionEvent(PieceSelectionEvent.EType.swapReturn) );
					puzzleLevelGameRes.m_SwapSettings.m_SwapEffect.PlayPieceEffect(oFrom, null, null, null);
                    // Each leg of the bounce needs its own MultiSwapTo, and the following wait
                    // must finish before the return leg starts, otherwise both legs would animate
                    // at once.
                    PuzzlePiece.MultiSwapTo(oFrom, oTo);
					oFrom.SwapToCR(false, fTime, nSpins, true, fScaleDelta, true);
					oTo.SwapToCR(false, fTime, nSpins, false, -fScaleDelta, true);

					do // we could wait for sequential completion, if swapping back/forth effects are undesirable
					{
						yield return null;
					} while (anyMoving);

                    PuzzlePiece.MultiSwapTo(oFrom, oTo);
                    oFrom.SwapToCR(false, fTime, nSpins, true, fScaleDelta, false);
					oTo.SwapToCR(false, fTime, nSpins, false, -fScaleDelta, false);

					do // we could wait for sequential completion, if swapping back/forth effects are undesirable
					{
						yield return null;
					} while (anyMoving);
					ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.failed));
					// Same rule as InvalidMove: once the failure count reaches m_FailedInputToFTUE
					// the tutorial is started a single time, until a good move resets the flag.
					if (++m_nFailedInputCount >= m_FailedInputToFTUE && !m_ShownFailedInputFTUE &&
						!activeFTUE && isFTUE)
					{
						StartCoroutine(crFTUE(m_FailedInputFTUE));
						m_ShownFailedInputFTUE = true;
					}
					yield break;
				}
				// Reset this so the FTUE doesn't happen again
				m_nFailedInputCount = 0;
				m_ShownFailedInputFTUE = false;

				movesEvent.IncMoveCount();
				selectedList.Activate(); // This displays the unique outline for each piece in the selection
				// Don't wait until it finishes, just let it play in parallel so the player does not have to wait
				selectedList.CompleteAndClear();

				if (m_pLastTouchInfo.m_bMergeMove)
				{
					// Called before and after the combo so the merge counts as a move for
					// consecutive splash bonuses.
					MatchThree_RemoveSplashBonusFreshness(); // merging counts as a move for consecutive bonuses
					yield return StartCoroutine(MatchThree_crExecuteCombo(oFrom, oTo));
					MatchThree_FalloffSplashBonus();
				}
				else	// normal swap between pieces
				{
					ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swap));
					puzzleLevelGameRes.m_SwapSettings.m_SwapEffect.PlayPieceEffect(oFrom, null, null, null);
                    PuzzlePiece.MultiSwapTo(oFrom, oToCoord, oTo, oFromCoord);
					oFrom.SwapToCR(false, fTime, nSpins, true, fScaleDelta, false);
					oTo.SwapToCR(false, fTime, nSpins, false, -fScaleDelta, false);

					do	// wait for pieces to move to thier new spots before anything else happens
					{
						yield return null;
					} while (anyMoving);
					ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.completed));
					MatchThree_RemoveSplashBonusFreshness();
					MatchThree_TryHitSpots(new MatchThree.CSwapInfo(oFromCoord, oToCoord), -1);
					MatchThree_FalloffSplashBonus();
				}
				MatchThree_BreakPieces();
			}
			yield return null;
		}
		else	// not chainQualified
		{
			InvalidMove();
		}
	}

	IEnumerator MatchThree_crExecuteTapTrigger(PuzzlePiece pp)
    {
		if (!puzzleLevelGameRes.m_SwapSettings.m_NoMovesForTap)
		{
			// A tap costs a move unless the swap settings say taps are free; the tap count always
			// increases.
			movesEvent.IncMoveCount();
		}
		movesEvent.IncTapCount();
		bool bSpreadFrosting = false;

        BoardSpot bs = pp.boardSpot;
        if (bs != null && bs.frosted) {
            bSpreadFrosting = true;
        }

		TapHintHand hint = pp.GetComponentInChildren<TapHintHand>();
		if (hint != null)
		{
			hint.disableTap();
		}
		pp.presetScoreSetID = m_ScoreHandler.getID();
        const bool FORCE_HIT = true;
        // The hit is forced and reuses the preset score set ID so all scoring from this tap is
        // grouped together.
        Puzzle.HitInfo hitInfo = new Puzzle.HitInfo(0, null, 0f, FORCE_HIT, false, bSpreadFrosting, true, pp.presetScoreSetID, true);
		HitPuzzlePiece(pp, hitInfo);
		
		yield return StartCoroutine(crWaitForBoardSpotHits());
		// Marking spots hit makes the finish step run the refill and cascade.
		m_bSpotsHit = true;
	}
	
	IEnumerator MatchThree_crExecuteCombo(PuzzlePiece pFrom, PuzzlePiece pTo)
    {
		movesEvent.IncMergeCount();

		// One score set ID is shared by both merged pieces and everything their effects create.
		int scoreID = m_ScoreHandler.getID(); // combos and all children they exponentially create use the same setID
		pFrom.presetScoreSetID = scoreID;
		pTo.presetScoreSetID = scoreID;

		// The merge-type piece is the one whose effect drives the combo: a ColorBomb always yields
		// the other piece, a TouchBomb is itself chosen, otherwise the lower enum value wins.
		PuzzlePiece pMergeTypePiece = MatchThree_GetMergeTypePiece(pFrom, pTo);
		PuzzlePiece pOtherPiece = (pFrom == pMergeTypePiece) ? pTo : pFrom;

		PuzzlePieceMod pMergeTypeMod = pMergeTypePiece.specialPieceLogicMod;
		PuzzlePieceMod pOtherPieceMod = pOtherPiece.specialPieceLogicMod;

		PuzzlePiece.eMatchingPieceType destroyedByPieceType = pMergeTypePiece.m_MatchingPieceType;
		PuzzlePiece.eMatchingPieceType destroyedByPieceType2 = pOtherPiece.m_MatchingPieceType;
		PuzzlePieceMod.eTypes destroyedByPieceMod = PuzzlePieceMod.eTypes.invalid;
		PuzzlePieceMod.eTypes destroyedByPieceMod2 = PuzzlePieceMod.eTypes.invalid;
		int destroyedByPieceModCount = 0;
		int destroyedByPieceModCount2 = 0;
		
		PuzzlePieceBuildOnMerge buildOnMerge = pMergeTypePiece.GetBuildOnMerge();
		PuzzlePieceBuildOnMerge buildOnMergeOther = pOtherPiece.GetBuildOnMerge();
		
		// Destroyed-by data is captured before the pieces die, since the pieces are no longer
		// usable afterwards.
		if (pMergeTypeMod)
		{
			destroyedByPieceMod = pMergeTypeMod.m_Type;
			if (buildOnMerge != null)
			{
				destroyedByPieceModCount += buildOnMerge.layer;
			}
		}

		if (pOtherPieceMod) 
		{
			destroyedByPieceMod2 = pOtherPieceMod.m_Type;
			if (buildOnMergeOther != null)
			{
				destroyedByPieceModCount2 += buildOnMergeOther.layer;
			}
		}

		float fTime = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapTime;
		float fScaleDelta = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapScale;

		BoardSpot bsFrom = pFrom.boardSpot;
		BoardSpot bsTo = pTo.boardSpot;
		CRPair oToCoord = pTo.coordinates;
		CRPair oFromCoord = pFrom.coordinates;
		ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swap));
		puzzleLevelGameRes.m_SwapSettings.m_SwapEffect.PlayPieceEffect(pFrom, null, null, null);
		int nSpins = puzzleLevelData.puzzleLevelGameRes.m_SwapSettings.m_SwapSpins;
        // First leg moves both pieces toward each other's spots; the second MultiSwapTo below
        // sends only pTo back, at 1.5 times the swap time, so the effect plays at the origin.
        PuzzlePiece.MultiSwapTo(pTo, oFromCoord, pFrom, oToCoord);
		pFrom.SwapToCR(false, fTime, nSpins, true, fScaleDelta, false);
		pTo.SwapToCR(false, fTime, nSpins, false, -fScaleDelta, false);
		do // swap the two pieces
		{
			yield return null;
		} while (anyMoving);
        PuzzlePiece.MultiSwapTo(pTo, oToCoord, pFrom, oFromCoord);
        pTo.SwapToCR(false, fTime * 1.5f, nSpins, true, fScaleDelta, false);
		do // swap back - play the effect back at origin
		{
			yield return null;
		} while (anyMoving);
		ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.completed));

		CommonLevelSetRes.eComboPrefabTypes eComboType = MatchThree_GetComboType(pFrom, pTo);
		UnityEngine.GameObject spPrefab = Game.Get.levelSetPrefabs.getComboPrefab(eComboType);

		// Ref1 - Create a new board piece based on these two pieces
		CommonLevelSetRes.ePrefabTypes eComboPiecePrefab = MatchThree_GetComboPiece(pFrom, pTo);
		// MatchThree_GetComboPiece always returns Invalid, so this branch is never taken as the
		// code stands.
		if (eComboPiecePrefab != CommonLevelSetRes.ePrefabTypes.Invalid)	// combine into a new piece
		{
			// Both pieces die and a dummy piece carrying the combo prefab takes over the
			// destination spot.
			pMergeTypePiece.Die();
			pOtherPiece.Die();

			bsFrom.puzzlePiece = null;
			bsTo.puzzlePiece = null;	// either the same, or both but bs is transient

			PuzzlePiece ppPrefab = Game.Get.levelSetPrefabs.getPrefab(eComboPiecePrefab).GetComponent<PuzzlePiece>();

			PuzzlePiece ppNew = ReplacePiece(bsTo, ppPrefab);

            ppNew.presetScoreSetID = scoreID;
            ppNew.AttachSpecialPiece(spPrefab);

			ppNew.merged = true; // used in scoring - takes place after hit processing, this flag should still be valid

			m_bSpotsHit = true; // trigger a chain of destruction

            yield break;
		}

        // combine into a new special piece with old piece, on the destination non-kitten piece
		if (eComboType != CommonLevelSetRes.eComboPrefabTypes.Invalid)
		{
			pMergeTypePiece.Die();
			pOtherPiece.Die();

			PuzzlePiece ppPrefab = Game.Get.levelSetPrefabs.getPrefab(CommonLevelSetRes.ePrefabTypes.DummyPiece).GetComponent<PuzzlePiece>();
			PuzzlePiece ppNew = ReplacePiece(bsTo, ppPrefab);

			UnityEngine.GameObject goSPNew = ppNew.AttachSpecialPiece(spPrefab);

			// REF2 - replace combo model with model from destroyed-by piece.  Necessary in the case were we swap powerup pices
			ReplacePieceMesh replaceMesh = goSPNew.GetComponent<ReplacePieceMesh>();
			if(replaceMesh != null)
			{
				replaceMesh.ReplaceMesh(destroyedByPieceType2, destroyedByPieceMod2);
			}
			
			EnableByPieceMod enableByPieceMod = goSPNew.GetComponent<EnableByPieceMod>();

			if (enableByPieceMod != null)
            {
				enableByPieceMod.Setup(destroyedByPieceMod);	// we may look up to this value OnDied
            }
		

			// From here on pOtherPiece is the new dummy piece, so the hit below lands on it.
			pOtherPiece = ppNew;
			ppNew.presetScoreSetID = scoreID;
			PuzzlePieceMod pNewMod = goSPNew.GetComponent<PuzzlePieceMod>();
			pNewMod.destroyedByPieceType = destroyedByPieceType;
			pNewMod.destroyedByPieceMod = destroyedByPieceMod;
			pNewMod.destroyedByPieceModCount = destroyedByPieceModCount;
			pNewMod.destroyedByPieceType2 = destroyedByPieceType2;
			pNewMod.destroyedByPieceMod2 = destroyedByPieceMod2;
			pNewMod.destroyedByPieceModCount2 = destroyedByPieceModCount2;
		}
		else	// pOtherPiece to be coerced into special piece
		{
			// With no combo prefab the merge-type piece dies and the other piece keeps its own
			// special effect, moved to the destination coordinate.
			pMergeTypePiece.Die();
			pOtherPiece.SwapTo(oToCoord);

			// pOtherPieceMod is dereferenced without a check, so this branch relies on the other
			// piece having a special mod.
			pOtherPieceMod.destroyedByPieceMod = destroyedByPieceMod;
            pOtherPieceMod.destroyedByPieceType = destroyedByPieceType;
            pOtherPieceMod.destroyedByPieceModCount = destroyedByPieceModCount;
			pOtherPieceMod.destroyedByPieceMod2 = destroyedByPieceMod2;
			pOtherPieceMod.destroyedByPieceType2 = destroyedByPieceType2;
            pOtherPieceMod.destroyedByPieceModCount2 = destroyedByPieceModCount2;
		}

		pOtherPiece.m_FXColor = pMergeTypePiece.m_FXColor;

        bool bSpreadFrosting = false;

        if (bsFrom.frosted || bsTo.frosted) {
            bSpreadFrosting = true;
        }

        // The from-spot is hit first; m_bsMergeFrom is set only afterwards, so it applies to the
        // piece hit alone.
        Puzzle.HitInfo hitInfo = new Puzzle.HitInfo(0, null, 0f, true, false, bSpreadFrosting, true, scoreID, true);
		HitBoardSpot(bsFrom, hitInfo);

		hitInfo.m_bsMergeFrom = bsFrom;
		HitPuzzlePiece(pOtherPiece, hitInfo);

		m_bSpotsHit = true;
    }

	PuzzlePiece MatchThree_GetMergeTypePiece(PuzzlePiece p1, PuzzlePiece p2)
	{
		PuzzlePieceMod psm1 = p1.specialPieceLogicMod;
		PuzzlePieceMod psm2 = p2.specialPieceLogicMod;
		PuzzlePieceMod.eTypes et1 = (psm1) ? psm1.m_Type : PuzzlePieceMod.eTypes.invalid;
		PuzzlePieceMod.eTypes et2 = (psm2) ? psm2.m_Type : PuzzlePieceMod.eTypes.invalid;

		if (et1 == PuzzlePieceMod.eTypes.ColorBomb) return p2;
		if (et2 == PuzzlePieceMod.eTypes.ColorBomb) return p1;
		if (et1 == PuzzlePieceMod.eTypes.TouchBomb) return p1;
		if (et2 == PuzzlePieceMod.eTypes.TouchBomb) return p2;
		if (et1 > et2) return p2;
		return p1;
	}

	CommonLevelSetRes.ePrefabTypes MatchThree_GetComboPiece(PuzzlePiece pFrom, PuzzlePiece pTo)
	{
		return CommonLevelSetRes.ePrefabTypes.Invalid;
	}

	CommonLevelSetRes.eComboPrefabTypes MatchThree_GetComboType(PuzzlePiece pFrom, PuzzlePiece pTo)
	{
		// Order matters: pairs are tested top to bottom and the first match wins, so a RowClear
		// with Bomb becomes FatRowClear before any later rule is tried.
		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.RowClear, PuzzlePieceMod.eTypes.Bomb) ||
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.RowClear, PuzzlePieceMod.eTypes.GrowingGem))
            return CommonLevelSetRes.eComboPrefabTypes.FatRowClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColumnClear, PuzzlePieceMod.eTypes.Bomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColumnClear, PuzzlePieceMod.eTypes.GrowingGem))
            return CommonLevelSetRes.eComboPrefabTypes.FatColumnClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.RowClear, PuzzlePieceMod.eTypes.ColumnClear))
            return CommonLevelSetRes.eComboPrefabTypes.RowAndColumnClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.RowClear, PuzzlePieceMod.eTypes.RowClear))
            return CommonLevelSetRes.eComboPrefabTypes.RowAndColumnClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColumnClear, PuzzlePieceMod.eTypes.ColumnClear))
            return CommonLevelSetRes.eComboPrefabTypes.RowAndColumnClear;


		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.Bomb, PuzzlePieceMod.eTypes.Bomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.GrowingGem, PuzzlePieceMod.eTypes.GrowingGem) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.Bomb, PuzzlePieceMod.eTypes.GrowingGem))
			return CommonLevelSetRes.eComboPrefabTypes.DoubleBomb;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.ColorBomb))
			return CommonLevelSetRes.eComboPrefabTypes.DoubleColorBomb;


		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.RowClear) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.ColumnClear) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.Bomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.TouchBomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.TouchAIBomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.ColorBomb, PuzzlePieceMod.eTypes.GrowingGem))
			return CommonLevelSetRes.eComboPrefabTypes.ReplaceColorBomb;


		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchBomb, PuzzlePieceMod.eTypes.RowClear))
			return CommonLevelSetRes.eComboPrefabTypes.RowClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchBomb, PuzzlePieceMod.eTypes.ColumnClear))
			return CommonLevelSetRes.eComboPrefabTypes.ColumnClear;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchBomb, PuzzlePieceMod.eTypes.Bomb))
			return CommonLevelSetRes.eComboPrefabTypes.Bomb;

		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchBomb, PuzzlePieceMod.eTypes.TouchBomb))
			return CommonLevelSetRes.eComboPrefabTypes.Bomb;


		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchAIBomb, PuzzlePieceMod.eTypes.RowClear) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchAIBomb, PuzzlePieceMod.eTypes.ColumnClear) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchAIBomb, PuzzlePieceMod.eTypes.Bomb) || 
			MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchAIBomb, PuzzlePieceMod.eTypes.GrowingGem))
			return CommonLevelSetRes.eComboPrefabTypes.ReplaceAIBomb;


		if (MatchThree_IsCombo(pFrom, pTo, PuzzlePieceMod.eTypes.TouchAIBomb, PuzzlePieceMod.eTypes.TouchAIBomb))
			return CommonLevelSetRes.eComboPrefabTypes.DoubleAIBomb;
		
		return CommonLevelSetRes.eComboPrefabTypes.Invalid;
	}

	bool MatchThree_IsCombo(PuzzlePiece pFrom, PuzzlePiece pTo, PuzzlePieceMod.eTypes eType1, PuzzlePieceMod.eTypes eType2)
	{
		PuzzlePieceMod psmFrom = pFrom.specialPieceLogicMod;
		PuzzlePieceMod psmTo = pTo.specialPieceLogicMod;
		// Both pieces must carry a special mod; the pair matches in either order.
		if (!psmFrom || !psmTo) return false;
		bool bCombo = (psmFrom.m_Type == eType1 && psmTo.m_Type == eType2) || 
		               (psmFrom.m_Type == eType2 && psmTo.m_Type == eType1);
		return bCombo;
	}

	public void MatchThree_RequestFill()
    {
        m_bRequestFill = true;
    }

	public PuzzleLevel.MatchBuilder.eTypes fillType
	{
		get { return m_eFillType; }
		set { m_eFillType = value; }
	}

	public IEnumerator MatchThree_crFillWatcher()
    {
        for(;;)
        {
            // Waits until a fill is requested and fills are not paused; the request flag is
            // cleared only after the pre-fill delay, so requests made during the delay are merged
            // into one fill.
            while (!m_bRequestFill || fillPauseAll )
            {
                yield return null;
            }

            yield return new WaitForSeconds(puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_PreFillDelay );

            m_bRequestFill = false;

			BuildFill();
        }
	}

	IEnumerator MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes eType = PuzzleLevel.MatchBuilder.eTypes.fill)
    {
		fillType = eType;
        MatchThree_RequestFill();
        isCascading = true;

		m_bFillDone = false;
        // Fill steps repeat until one step finishes with nothing left to resolve, then wait for
        // the requested fill and board spot movement to end.
        while(!m_bFillDone)
        {
            yield return StartCoroutine(MatchThree_crRunFillStep());
        }
        while(m_bRequestFill || anyMovingBS)
            yield return null;

		isCascading = false;

		RebuildPotentialMoves();
	}

	public IEnumerator MatchThree_crRunFillStep()
    {
        if (!anyMoving && !anyMovingBS)
        {
            yield return StartCoroutine(MatchThree_crMoveClimbers());
        }
		// Both flags are reset at the start of each step; any later stage that dirties m_bSpotsHit
		// or finds outstanding work sets m_bFillDone back to false so another step runs.
		m_bSpotsHit = false;
		m_bFillDone = true;
        if( MatchThree_AreAnyPathFollowersMoving() )
        {
    		yield return StartCoroutine(MatchThree_crWaitForPathFollowersToStop());
            m_bFillDone = false;
            yield break; // fixes refilling whole board after a chain perfect
        }
        yield return StartCoroutine(MatchThree_crProcessClimbers()); // can trigger a break reaction
        if( m_bSpotsHit ) // can be dirtied by last step _crProcessClimbers
        {
            m_bFillDone = false;
            yield break;
        }

		yield return StartCoroutine(MatchThree_crRemoveBrokenPieces());
		if( m_bSpotsHit ) // can be dirtied by last step _crRemoveBrokenPieces
		{
		    m_bFillDone = false;
        }
		// Ref1 - Now that the pieces have been assigned to climbers, remove the excess breakable blocks that are breaking
		int nMaxBlockBreaks = puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_MaxConcurrentBlockBreaks;
		MatchThree_TryHitSpots(null, nMaxBlockBreaks); // sets m_bSpotsHit to true or false
        MatchThree_CollectDroppers(); // can trigger a break reaction
        if( m_bSpotsHit )
        {
            m_bFillDone = false;
        }


		yield return StartCoroutine(MatchThree_crProcessPostMoveQueue());

        yield return StartCoroutine(MatchThree_crProcessPendingPieces());
        if( m_bSpotsHit || m_bMatchesDestected )
        {
            m_bFillDone = false;
			yield break;
        }

        // Any block, spot or piece hit still in progress, or an active special piece, means the
        // board has not settled.
        if (m_nNumBlocksBeingDestroyed > 0 ||
            m_nBoardSpotHits > 0 ||
			m_nPuzzlePieceHits > 0 ||
			m_nSpecialPieceActive > 0)
        {
            m_bFillDone = false;
			yield break;
        }

		if (anyMoving || anyMovingBS || m_bRequestFill)
        {
            m_bFillDone = false;
            yield break;
        }
		
		// Post-cascade pieces are promoted to the pending list only once everything else is idle,
		// then another step runs to process them.
		if (m_pPostCascadePendingPieces.Count > 0)
		{
			foreach (SpecialPiece specialPiece in m_pPostCascadePendingPieces)
			{
				m_pPendingPieces.Add(specialPiece);
			}
			m_pPostCascadePendingPieces.Clear();
			m_bFillDone = false;
            yield break;
		}

		MatchThree_TryDestroyPies();
		if (MatchThree_AreAnyPiesActive())
		{
			m_bFillDone = false;
		}


		if (m_bFillDone)
		{
			// Ref3 - New Kittens are handled by climbers now
			yield return StartCoroutine(MatchThree_crAddNewClimbers());
			if (m_bSpotsHit) // AddNew() MUST set this if new kittens added
			{
				m_bFillDone = false;
				yield break;
			}
		}

        if (m_bFillDone && MatchThree_AreAnyCakesMoving())
        {
            m_bFillDone = false;
            yield break;
        }

		// Scrolling might be on the fill step or different
        while (puzzleView.isScrolling)
        {
            yield return null;
            m_bFillDone = false;
        }


		if (m_bFillDone && followerManager != null)
        {
			// New paths are blocked while followers update, unless the level scrolls; they are
			// allowed again only once no follower is still moving.
			if (!isScrollingLevel) // don't allow a new path to be created while scrolling
			{
				followerManager.allowPathAdd = false;
			}
			yield return StartCoroutine(MatchThree_PathFollowerPostMoveUpdate());
			if (MatchThree_AreAnyPathFollowersMoving())
			{
				m_bFillDone = false;
				yield break;
			}
			followerManager.allowPathAdd = true;
		}

		if (m_bFillDone)
		{
			ZEventSystem.Raise(new PuzzleViewEvent(PuzzleViewEvent.actions.process));
        }

	}

	public void TryHitAndFill()
	{
		// Skipped during a cascade because the running fill loop already handles hits.
		if (isCascading)
			return;
		MatchThree_TryHitSpots(null, -1);
		StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));
	}

	public void AssertNoPendingPieces()
	{
		foreach (PuzzlePiece allPiece in allPieces)
		{
		}
	}

	public void MatchThree_EnqueuePendingPiece(PuzzlePiece pp, bool bPostCascade = false)
	{
		// A piece already queued or with no special piece is ignored, so each special piece is
		// queued at most once.
		if (pp.IsQueuedForHit || pp.specialPiece == null ) return;
		if (pp.boardSpot != null)
        {
        }
		StartCoroutine(pp.specialPiece.crPending());
		if (bPostCascade)
		{
			m_pPostCascadePendingPieces.Add(pp.specialPiece);
		} 
		else
		{
			m_pPendingPieces.Add(pp.specialPiece);
		}
		
		// The flag is set after queuing, which is what makes repeated calls for the same piece do
		// nothing.
		pp.IsQueuedForHit = true;
	}
}
