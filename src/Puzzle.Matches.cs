/*
 * Resolves matches on the match-three board: finds matched blocks, destroys them, merges them into
 * newly created special pieces, and picks refill pieces. Special pieces queued during a move are
 * kept in m_pPendingPieces and set off one at a time by MatchThree_crProcessPendingPieces, with a
 * configurable delay between each. The same spacing is applied to the post-move queue and to block
 * destruction, using puzzleTime against a stored timestamp. Possible moves are built a few spots
 * per frame by a single restartable coroutine. m_nNumBlocksBeingDestroyed is raised and lowered
 * around each block's destruction so that other coroutines can wait for all blocks to finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MatchThree;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
    //	Callback when a special piece has been set to be created at the end of the current move.
    private void MatchThree_EnqueuePendingSpecialPiece(SpecialPiece specialPiece)
    {
        // Only a non-null piece starts its pending coroutine, but the entry is added to the list
        // either way; null entries are removed later in MatchThree_crProcessPendingPieces.
        if (specialPiece != null)
        {
            StartCoroutine(specialPiece.crPending());
        }
        PuzzlePiece pp = (specialPiece != null) ? specialPiece.GetPuzzlePiece() : null;
        if (pp != null && pp.isLayered && !pp.GetLayered().Full())
        {
        }

        // The list may end up with duplicate entries, since nothing here checks whether the piece
        // is already pending.
        m_pPendingPieces.Add(specialPiece);
    }

    /// <summary>
    /// Removes the piece from both pending lists and clears the queued-for-hit flag on its board
    /// piece; that flag is reset only when m_pPendingPieces exists.
    /// </summary>
    public void MatchThree_RemovePendingSpecialPiece(SpecialPiece specialPiece)
    {
        if (m_pPendingPieces != null)
        {
            m_pPendingPieces.Remove(specialPiece);
            PuzzlePiece pp = specialPiece.GetPuzzlePiece();
            if(pp != null)
            {
                pp.IsQueuedForHit = false;
            }
        }
        if (m_pPostCascadePendingPieces != null)
        {
            m_pPostCascadePendingPieces.Remove(specialPiece);
        }
    }

    /// <summary>
    /// Sorts top to bottom (larger y first), then left to right by x, with null entries last; for
    /// example, pieces at y=2 and y=1 compare as -1, so the y=2 piece comes first.
    /// </summary>
    public static int CompareByPosition(MonoBehaviour pp0, MonoBehaviour pp1)
    {
        if (pp0 == null || pp1 == null)
        {
            // Two nulls are equal; a null pp0 returns 1, which places it after any live object.
            return (pp0 == pp1) ? 0 : ((pp0 == null) ? 1 : -1);
        }
        if (pp0.transform.position.y == pp1.transform.position.y)
        {
            if (pp0.transform.position.x == pp1.transform.position.x)
            {
                return 0;
            }
            return (pp0.transform.position.x < pp1.transform.position.x) ? -1 : 1;
        }
        // The larger y sorts first, which gives the top-to-bottom order.
        return (pp0.transform.position.y < pp1.transform.position.y) ? 1 : -1;
    }

    /// <summary>
    /// This is the reverse vertical order: smaller y comes first, ties are broken left to right,
    /// and nulls sort first (-1 when pp0 is null).
    /// </summary>
    public static int CompareByPositionBottomToTop(MonoBehaviour pp0, MonoBehaviour pp1)
    {
        if (pp0 == null || pp1 == null)
        {
            return (pp0 == pp1) ? 0 : ((pp0 == null) ? -1 : 1);
        }
        if (pp0.transform.position.y == pp1.transform.position.y)
        {
            if (pp0.transform.position.x == pp1.transform.position.x)
            {
                return 0;
            }
            return (pp0.transform.position.x < pp1.transform.position.x) ? -1 : 1;
        }
        // For example, y=1 against y=2 returns -1, so the lower piece comes first.
        return (pp0.transform.position.y < pp1.transform.position.y) ? -1 : 1;
    }

    /// <summary>
    /// List.Sort is not stable, so pieces at exactly the same position may end up in any relative
    /// order.
    /// </summary>
    public static void SortByPiecesByPosition(List<PuzzlePiece> ppl, bool bottomToTop = false)
    {
        if (bottomToTop)
        {
            ppl.Sort(CompareByPositionBottomToTop);
        }
        else
        {
            ppl.Sort(CompareByPosition);
        }
    }

    /// <summary>
    /// Same as SortByPiecesByPosition but for special pieces, and the direction must always be
    /// passed in.
    /// </summary>
    public static void SortSpecialPiecesByPiecesByPosition(List<SpecialPiece> ppl, bool bottomToTop)
    {
        if (bottomToTop)
        {
            ppl.Sort(CompareByPositionBottomToTop);
        }
        else
        {
            ppl.Sort(CompareByPosition);
        }
    }

    public bool IsSpecialPiecePending(SpecialPiece sp)
    {
        if (m_pPendingPieces != null)
        {
            // A linear scan by reference equality, so its cost grows with the number of pending
            // pieces.
            foreach (SpecialPiece spTmp in m_pPendingPieces)
            {
                if (spTmp == sp)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets off at most one pending special piece per call. After sorting bottom to top, it scans
    /// from the end of the list, so the topmost, then rightmost, candidate is tried first. It takes
    /// the first one whose board piece is in view or that has no board piece at all.
    /// </summary>
    private IEnumerator MatchThree_crProcessPendingPieces()
    {
        if (m_pPendingPieces.Count > 0)
        {
            SortSpecialPiecesByPiecesByPosition(m_pPendingPieces, true);

            // Stepping i back after RemoveAt rechecks the element that shifted into the freed
            // index, so runs of nulls are all removed.
            for (int i = 0; i < m_pPendingPieces.Count; i++)
            {
                if (m_pPendingPieces[i] == null)
                {
                    m_pPendingPieces.RemoveAt(i);
                    i--;
                }
            }

            SpecialPiece sp = null;
            PuzzlePiece pp = null;
            int nIndex = m_pPendingPieces.Count - 1;
            while(nIndex >= 0)
            {
                SpecialPiece tempSpecialPiece = m_pPendingPieces[nIndex];
                PuzzlePiece tempPP = null;
                tempPP = tempSpecialPiece.GetPuzzlePiece();
                // A special piece with no board piece is still accepted; it is set off through its
                // PuzzlePieceMod in the else branch below.
                if(tempPP == null  || inViewPieces.Contains(tempPP))
                {
                    pp = tempPP;
                    sp = tempSpecialPiece;
                    break;
                }
                nIndex--;
            }

            // If no candidate is in view, nothing is triggered and m_bSpotsHit stays as it was.
            if(sp == null)
            {
                yield break;
            }

            // The spots-hit flag is raised before the delay check, so the board counts as busy
            // even while it waits for the delay to run out.
            m_bSpotsHit = true;
            float fDelay = puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_PendingPieceDelay;
            if(isPostRound)
            {
                fDelay = puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_PendingPiecePostRoundDelay;
            }
            // Spacing between triggers: if the last trigger was at 10.0 and the delay is 0.3,
            // calls return early until puzzleTime reaches 10.3. The post-round delay replaces the
            // normal one when isPostRound is set.
            if (puzzleTime < m_dLastSpecialPieceTrigger + fDelay)
            {
                yield break;
            }
            ++destructionRound;
            HitInfo hitInfo = new HitInfo(0, null, 0.0f, false, false, false, false, 0, true);
            hitInfo.m_bDelayedHit = true;
            if (pp != null)
            {
                // An existing preset score set id is kept so all of this piece's scoring stays
                // grouped; a new id is taken only when it is still zero.
                if (pp.presetScoreSetID == 0)
                {
                    pp.presetScoreSetID = m_ScoreHandler.getID();
                }
                hitInfo.m_ScoreSetID = pp.presetScoreSetID;
                pp.IsQueuedForHit = false;
                // The board-piece hit is started without waiting, while the no-board-piece path
                // below waits for crSPL to finish before the timestamp is updated.
                StartCoroutine(PuzzlePieceHit(pp, hitInfo, true));
            }
            else
            {
                PuzzlePieceMod ppm = sp.GetComponent<PuzzlePieceMod>();
                yield return StartCoroutine(crSPL(ppm, false, hitInfo, false));
            }
            // The timestamp is taken after the hit starts, so the next pending piece has to wait a
            // full delay from this point.
            m_dLastSpecialPieceTrigger = puzzleTime;
        }

        yield break;
    }

    /// <summary>
    /// Takes at most one PuzzlePieceMod from the post-move queue per call, spaced more than 0.20
    /// seconds of puzzleTime apart; with the last use at 5.0, the next one comes only after 5.2.
    /// </summary>
    IEnumerator MatchThree_crProcessPostMoveQueue()
    {

        if (m_PostMoveQueue.Count > 0)
        {
            // The board is flagged as having hits whenever the queue is non-empty, even when this
            // call is throttled.
            m_bSpotsHit = true;
            if (puzzleTime > m_dLastPostMoveQueueUse + 0.20f)
            {
                m_dLastPostMoveQueueUse = puzzleTime;
                PuzzlePieceMod ppm = m_PostMoveQueue.Dequeue();

                // A null entry is still dequeued and uses up this time slot, but has no effect.
                if (ppm != null)
                {
                    Puzzle.HitInfo hitInfo = new Puzzle.HitInfo(0, null, 0.0f, false, false, false, false, 0, true);

                    yield return StartCoroutine(crSPL(ppm, false, hitInfo, false));
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Chooses the piece that fills crTarget. The assistance-selected psd.nextWP is returned
    /// directly when fill matches are allowed and a potential match exists (or is not required).
    /// Otherwise shuffled candidates are tested, and the best one found is returned in this order:
    /// keeps a potential move, matches a neighbour, avoids a match, then nextWP.
    /// </summary>
    private PuzzlePiece MatchThree_SelectPrefabForFill(CRPair crTarget, PieceSetData psd, CBoardAnalyzer.CSimpleBoard pSimpleBoard, bool bDoNotAllowFillMatches, bool bForceOnePotentialMatch)
    {
        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
        // Starts as true, so when a potential match is not being forced the board is treated as
        // already having one and that costly check is skipped.
        bool bBoardHasPotentialMatches = true;
        if (bForceOnePotentialMatch)
        {
            bBoardHasPotentialMatches = pBoardAnalyzer.CalcHasPotentialMatches(pSimpleBoard, true);
        }

        //	See if assistance is called for that would override random selections.
        puzzleAssistance.MatchThree_Evaluate(psd);

        PuzzlePieceSet.WeightedPiece wp = psd.nextWP;
        PuzzlePiece nextPP = (wp != null) ? wp.puzzlePiece : null;
        // Fast path: fill matches are allowed and a move already exists, so the weighted random
        // pick is used as it is.
        if (bDoNotAllowFillMatches == false)
        {
            if (bBoardHasPotentialMatches)
            {
                return nextPP;
            }
        }

        PuzzlePiece noMatch = null;
        PuzzlePiece potentialMatch = null;
        PuzzlePiece neighborMatch = null;
        // Null candidates are filtered out of the shuffled sequence before the loop runs.
        foreach (PuzzlePieceSet.WeightedPiece wpTmp in psd.matchingTypes.EShuffle().BeginWith(wp).Where(wpCandidate => wpCandidate != null))
        {
            PuzzlePiece ppTmp = wpTmp.puzzlePiece;
            bool bCenterFillSpaceMatches = false;
            // When fill matches are allowed, bCenterFillSpaceMatches stays false and every
            // candidate goes on to the potential-move checks.
            if (bDoNotAllowFillMatches)
            {
                bCenterFillSpaceMatches = pBoardAnalyzer.CalcHasMatchesAfterFill(crTarget, ppTmp, pSimpleBoard);
                if (!bCenterFillSpaceMatches && noMatch == null)
                {
                    noMatch = ppTmp;
                    // Without a forced potential match, the first non-matching candidate is
                    // enough, so the search stops there.
                    if (bForceOnePotentialMatch == false)
                    {
                        // Optimization, since we are not using potentials, any non matching piece like the first is valid - exit now.
                        break;
                    }
                }
            }
            if (!bCenterFillSpaceMatches)
            {
                if (bForceOnePotentialMatch)
                {
                    // If the board already had a potential match, any candidate that reaches here
                    // qualifies at once; otherwise the candidate must create one after the fill.
                    bool bHasPotentialMatchesBeforeAndAfterFill = bBoardHasPotentialMatches || pBoardAnalyzer.CalcHasPotentialMatchesAfterFill(crTarget, ppTmp, pSimpleBoard, true);
                    if (bHasPotentialMatchesBeforeAndAfterFill && potentialMatch == null)
                    {
                        potentialMatch = ppTmp;
                        break; // Optimization, the most desired piece is found.
                    }
                    else if (!bHasPotentialMatchesBeforeAndAfterFill)
                    {
                        // Fallback ranking: a candidate that creates no potential move but matches
                        // a neighbour is kept as the second-best choice.
                        bool bFillMatchesNeighbor = pBoardAnalyzer.CalcFillMatchesNeighbor(crTarget, ppTmp, pSimpleBoard, true);
                        if (bFillMatchesNeighbor && neighborMatch == null)
                        {
                            neighborMatch = ppTmp;
                        }
                    }
                }
            }
        }

        // Try to return the best; else least worst; else worst option.
        return potentialMatch ?? neighborMatch ?? noMatch ?? nextPP;
    }

    /// <summary>
    /// Clears hints and then restarts the potential-move build at 3 board spots per frame.
    /// </summary>
    public void RebuildPotentialMoves()
    {
        hintManager.HintReset();
        BuildPotentialMoves(3);
    }

    /// <summary>
    /// Stops any build that is still running, so only one build coroutine works on the shared board
    /// snapshot and analyzer at a time.
    /// </summary>
    private void BuildPotentialMoves(int nSpotsPerFrame)
    {
        if (m_crBuildMoves != null)
        {
            StopCoroutine(m_crBuildMoves);
            m_crBuildMoves = null;
        }
        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
        CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pBuildMovesBoard;
        // m_pBuildMovesBoard is refilled from the live board and the analyzer's results are
        // cleared before the new build starts, so results from an earlier board state are not
        // carried over.
        pSimpleBoard.Fill(this, false);
        pBoardAnalyzer.ClearPotentialMatches();
        m_crBuildMoves = StartCoroutine(MatchThree_crBuildPotentialMoves(nSpotsPerFrame, pSimpleBoard));
    }

    /// <summary>
    /// Processes nSpotsPerFrame spots each frame until the analyzer reports it is ready, then
    /// clears the handle so that BuildPotentialMoves knows nothing is running.
    /// </summary>
    IEnumerator MatchThree_crBuildPotentialMoves(int nSpotsPerFrame, CBoardAnalyzer.CSimpleBoard pSimpleBoard)
    {
        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
        while (pBoardAnalyzer.ArePotentialMatchesReady() == false)
        {
            pBoardAnalyzer.BuildPotentialMatches(nSpotsPerFrame, pSimpleBoard);
            yield return null;
        }
        m_crBuildMoves = null;
    }

    /// <summary>
    /// Looks for matches and starts destroying at most nNumMatches blocks (a negative value means
    /// no limit). User swaps and cascades use different spacing between blocks. A second pass runs
    /// only when the first pass finds no blocks.
    /// </summary>
    private void MatchThree_TryHitSpots(MatchThree.CSwapInfo pSwapInfo, int nNumMatches = -1)
    {
        double dTimeBetweenBlocks = puzzleLevelData.puzzleLevelGameRes.m_DestroyBlockSettings.m_TimeBetweenBlocks;
        bool bIsUserMatch = (pSwapInfo != null);
        if (bIsUserMatch == true)
        {
            dTimeBetweenBlocks = puzzleLevelData.puzzleLevelGameRes.m_DestroyBlockSettings.m_TimeBetweenUserBlocks;
        }
        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
        CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pSimpleBoard;
        m_pSimpleBoard.Fill(this);
        int nHitCount = 0;
        List<CBoardAnalyzer.CMatchBlock> blocks = m_pTryHitSpecialPieceMatchBlocks;
        // This fill (with the true flag) feeds the first match pass into the special-piece block
        // list; only if that finds nothing is the board refilled without the flag and searched
        // again.
        m_pSimpleBoard.Fill(this, true);
        blocks.Clear();
        pBoardAnalyzer.CalcMatches(blocks, pSimpleBoard, true);
        if(blocks.Count <= 0)
        {
            blocks = m_pTryHitSpotsMatchBlocks;
            m_pSimpleBoard.Fill(this);
            blocks.Clear();
            pBoardAnalyzer.CalcMatches(blocks, pSimpleBoard, true);
        }
        
        // The detected flag reflects every block found, including blocks that are skipped below
        // because their pieces are still moving.
        m_bMatchesDestected = (blocks.Count > 0);
        foreach (CBoardAnalyzer.CMatchBlock pBlock in blocks)
        {
            // Blocks whose pieces are still moving are skipped without counting against
            // nNumMatches, so they can be picked up on a later call.
            if (MatchThree_ArePiecesInMatchMoving(pBlock))
            {
                continue;
            }
            if (nNumMatches >= 0 && nHitCount >= nNumMatches)
            {
                break;
            }
            // The count goes up before the time check, so a block held back by the spacing still
            // uses up one of nNumMatches.
            ++nHitCount;

            // Spacing: with the last destroy at 2.0 and a gap of 0.15, no block starts before
            // 2.15. Because the timestamp is then set to now, a positive gap lets at most one
            // block start per call.
            double fBlockDestroyTime = m_fLastBlockDestroyTime + dTimeBetweenBlocks;
            if (fBlockDestroyTime > puzzleTime)
            {
                break;
            }
            m_fLastBlockDestroyTime = puzzleTime;
            StartCoroutine(MatchThree_crDestroyBlock(pBlock, pSwapInfo));
        }
    }

    /// <summary>
    /// Destroys one matched block. It updates cascade and score state, picks any powerup to create,
    /// and then either merges the pieces into it or just hits the spots. It waits for splashes and
    /// spot hits before lowering m_nNumBlocksBeingDestroyed.
    /// </summary>
    private IEnumerator MatchThree_crDestroyBlock(CBoardAnalyzer.CMatchBlock pBlock, MatchThree.CSwapInfo pSwapInfo)
    {
        bool bIsUserMatch = (pSwapInfo != null);
        movesEvent.IncMatchTypeCount(pBlock.m_eMatchType);
        // A user swap resets the cascade chain to 0, and each cascade block increases it by one;
        // the cascade limit is then evaluated against this count.
        if (bIsUserMatch == true)
        {
            m_nNumCascadeMatches = 0;
        }
        else
        {
            m_nNumCascadeMatches++;
            movesEvent.IncCascadeMatches();
        }
        cascadeLimit.Evaluate(m_nNumCascadeMatches, puzzleAssistance.assistanceLevel);

        // The counter is lowered only at the end, after all waits, so
        // MatchThree_crWaitForBlocksToDestroy keeps waiting while any block is still being
        // resolved.
        m_nNumBlocksBeingDestroyed++;

        //  Gather board spots
        List<BoardSpot> pSpots = pBlock.ToList(this);

        // see if there is double score
        bool doubler = false;
        // If any spot has a multiply piece, the whole block is flagged as doubled in the destroy
        // event.
        foreach (BoardSpot bs in pSpots)
        {
            if (bs.multiplyPiece)
            {
                doubler = true;
                break;
            }
        }
               
        //	Inform the sound manager that it needs to prepare a certain sound event.
        ZEventSystem.Raise(new DestroyBlockEvent(pBlock, m_nNumCascadeMatches,doubler));

        // Check special pieces
        EMatchType eMatchType = pBlock.m_eMatchType;
        // Holds up to 3 special pieces to create; nNumSpecialPieces says how many entries are
        // valid.
        SSpecialPiece[] pSpecialPieces = new SSpecialPiece[3];
        int nNumSpecialPieces = 0;
        // Square matches create powerups only if the level does not disable touch bombs.
        if (eMatchType != EMatchType.Match_Square || puzzleLevelData.puzzleLevel.m_DisableTouchBombs == false)
        {
            nNumSpecialPieces = GetPowerupPrefabs(eMatchType, pBlock.m_ePieceType, pSpecialPieces);
        }
        bool bMergeSpecialPieces = true;
        // Merging needs every spot to have a special-merge piece; one empty spot or one ordinary
        // piece turns it off.
        for (int i = 0; i < pSpots.Count; i++)
        {
            if (!pSpots[i].puzzlePiece || !pSpots[i].puzzlePiece.IsSpecialMergePiece)
            {
                bMergeSpecialPieces = false;
            }
        }

        // A full merge replaces the normal powerup choice with the super bomb prefab and unlocks
        // the achievement.
        if (bMergeSpecialPieces)
        {
            nNumSpecialPieces = GetSuperBombPrefab(pBlock.m_ePieceType, pSpecialPieces);
            GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.TripleComboGem);
        }

        int scoreID = m_ScoreHandler.getID();

        // Touch-bomb trigger score is added once for each touch-bomb piece in the block, and only
        // when the block is not a special-piece merge.
        if (!bMergeSpecialPieces)
        {
            foreach (BoardSpot bs in pSpots)
            {
                if (bs.puzzlePiece != null && bs.puzzlePiece.specialPieceLogicType == PuzzlePieceMod.eTypes.TouchAIBomb)
                {
                    m_ScoreHandler.addScore(ScoreRes.Get.m_TouchBombTrigger, scoreID);

                }
            }
        }
        ScorePowerupCreation(pSpecialPieces, nNumSpecialPieces, scoreID);

        // Extra-piece score counts distinct spots beyond three; 5 distinct spots give 2 times
        // m_ExtraPiece.
        if (pSpots.Count > 3)
        {
            m_ScoreHandler.addScore(((new HashSet<BoardSpot>(pSpots)).Count - 3) * ScoreRes.Get.m_ExtraPiece, scoreID);
        }

        // A single frosted spot in the block is enough to make the hit spread frosting.
        bool bSpreadFrosting = false;
        foreach (BoardSpot pSpot in pSpots)
        {
            if (pSpot.frosted)
            {
                bSpreadFrosting = true;
            }
        }

        //  Spread Frosting from the pieces involved in the swap to the block.
        //  This is important to support frosting that's more 3d, because the pieces swap in 3D space and over 2D space
        //  it looks like the piece on top of the frosting is being disconnected from the frosting that was underneath it.
        if (pSwapInfo != null && puzzleLevelGameRes.m_FrostingSettings.m_SpreadFromSwappedPiece)
        {
            // The swapped-from and swapped-to spots are checked separately; either one being
            // frosted turns spreading on.
            BoardSpot bsSwapFrom = GetBoardSpot(pSwapInfo.m_oSwapFrom);
            bSpreadFrosting |= (bsSwapFrom != null && bsSwapFrom.frosted);

            BoardSpot bsSwapTo = GetBoardSpot(pSwapInfo.m_oSwapTo);
            bSpreadFrosting |= (bsSwapTo != null && bsSwapTo.frosted);
        }

        // Every hit in this block shares scoreID, so its points collect into one score set until
        // it is flushed.
        HitInfo hitInfo = new HitInfo(0, null, 0.0f, false, false, bSpreadFrosting, bIsUserMatch, scoreID, true);
        hitInfo.m_bHitFromMatch = true;


        ++destructionRound;
        m_bSpotsHit = true;

        //  prepare neighbors to merge into the pieces when the destroy
        MatchThree_TrySetPiecesToMerge( pSpots);

        // if there is a special piece, setup merge to center and create it
        // also track to bonus parts in parts of the match
        if (nNumSpecialPieces > 0)
        {
            // If no spot can hold the special piece, the block is destroyed as a normal match
            // instead.
            bool bCanFindSpotForSpecialPiece = MatchThree_ChooseSpotsInBlockToCreatePieces(pSwapInfo, pBlock, pSpecialPieces, nNumSpecialPieces);

            if (bCanFindSpotForSpecialPiece)
            {
                // Do merge to special pieces
                yield return StartCoroutine(MatchThree_crMergePiecesToSpecialPiece(hitInfo, pBlock, pSpecialPieces, nNumSpecialPieces, pSpots));
            }
            else
            {
                HitBoardSpots(pSpots, hitInfo);
                // Score is flushed right away here; on the merge path it is flushed inside the
                // merge coroutine after the merge animation time.
                m_ScoreHandler.flushScore(scoreID);

            }
        }
        else
        {
            // Just die like normal
            HitBoardSpots(pSpots, hitInfo);
            m_ScoreHandler.flushScore(scoreID);
        }

        //  Wait until splashes are finished (until the color spots have stopped being added)
        yield return StartCoroutine(MatchThree_crWaitForSplashes());

        // Runs after the splash wait, so the counter is lowered only once both splashes and spot
        // hits are done.
        yield return StartCoroutine(crWaitForBoardSpotHits());

        --m_nNumBlocksBeingDestroyed;
    }

    /// <summary>
    /// Uses the first spot whose piece has a build-on-merge component as the merge point. Every
    /// moveable, non-special piece in the block is set to fly to that spot when it dies. If no such
    /// spot exists, nothing changes.
    /// </summary>
    private void MatchThree_TrySetPiecesToMerge( List<BoardSpot> pSpots)
    {
        // Find, if any component is a target
        BoardSpot bsFound = null;
        for (int i = 0; i < pSpots.Count; i++)
        {
            //  The piece to merge in the center is a moveable piece, so search the spots for
            //  a moveable that's still moving toward its spot. Choose that piece.
            BoardSpot bs = pSpots[i];
            PuzzlePiece pp = bs.puzzlePiece;
            // The cast relies on the UnityEngine.Object bool conversion, so a missing component
            // counts as false.
            if (pp != null && (bool)pp.GetBuildOnMerge())
            {
                bsFound = bs;
                break;
            }
        }

        // Then set all special pieces to march to it.
        if (bsFound != null)
        {
            // Setup special piece to move to the center.
            for (int i = 0; i < pSpots.Count; i++)
            {
                BoardSpot bs = pSpots[i];
                if (bs.moveable && bs.puzzlePiece && !bs.puzzlePiece.IsSpecialPiece)
                {
                    bs.puzzlePiece.mergeOnDie = true;
                    bs.puzzlePiece.mergeOnDiePosition = bsFound.localPosition;
                }
            }
        }
    }

    /// <summary>
    /// Takes a border object from m_pMatchBorders; callers reparent it under this puzzle.
    /// </summary>
    public GameObject GetMatchBorder()
    {
        return m_pMatchBorders.Get().gameObject;
    }

    /// <summary>
    /// Builds a hint border colored from colorSample. It outlines pOtherSpots when there is no
    /// block, otherwise the block itself.
    /// </summary>
    private PuzzleMatchBorder MatchThree_CreateHintBorder(PuzzlePiece colorSample, CBoardAnalyzer.CMatchBlock pBlock, HashSet<BoardSpot> pOtherSpots)
    {
        GameObject borderObject = GetMatchBorder();
        borderObject.transform.parent = transform;
        PuzzleMatchBorder ppResult = null;
        if (borderObject)
        {
            Color c = colorSample.m_BorderColor;
            ppResult = borderObject.GetComponent<PuzzleMatchBorder>();
            if (pBlock == null)
            {
                ppResult.Setup(this, pOtherSpots, c, false, true);
            }
            else
            {
                ppResult.Setup(this, pBlock, c, false, true);
            }
        }
        return ppResult;
    }

    private void MatchThree_CreateBorder(List<BoardSpot> pSpots, CBoardAnalyzer.CMatchBlock pBlock)
    {
        GameObject borderObject = GetMatchBorder();
        borderObject.transform.parent = transform;
        if (borderObject)
        {
            // White is used only if no spot in the block has a piece; otherwise the color comes
            // from the first spot that has one.
            var iColor = Color.white;
            foreach (BoardSpot bs in pSpots)
            {
                if (bs.puzzlePiece)
                {
                    iColor = bs.puzzlePiece.m_BorderColor;
                    break;
                }
            }

            PuzzleMatchBorder ppResult = borderObject.GetComponent<PuzzleMatchBorder>();
            ppResult.Setup(this, pBlock, iColor, true, false);
        }
    }


    /// <summary>
    /// Builds a fresh spot list from the block on each call and reports true as soon as any piece
    /// is moving.
    /// </summary>
    private bool MatchThree_ArePiecesInMatchMoving(CBoardAnalyzer.CMatchBlock pBlock)
    {
        List<BoardSpot> pSpots = pBlock.ToList(this);
        foreach (BoardSpot bs in pSpots)
        {
            if (bs.puzzlePiece && bs.puzzlePiece.IsMoving)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Polls once per frame until no piece in the spots is still animating; it always yields at
    /// least one frame, even when nothing is animating.
    /// </summary>
    private IEnumerator MatchThree_crWaitForPiecesToAnimateTo(List<BoardSpot> pSpots)
    {
        bool bWaitForMovement = true;
        while (bWaitForMovement)
        {
            bWaitForMovement = false;
            foreach (BoardSpot bs in pSpots)
            {
                if (bs.puzzlePiece)
                {
                    bWaitForMovement |= bs.puzzlePiece.IsAnimatingTo;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same wait as the spot version but over pieces; null pieces are ignored.
    /// </summary>
    private IEnumerator MatchThree_crWaitForPiecesToAnimateTo(List<PuzzlePiece> pPieces)
    {
        bool bWaitForMovement = true;
        while (bWaitForMovement)
        {
            bWaitForMovement = false;
            foreach (PuzzlePiece pp in pPieces)
            {
                if (pp != null)
                {
                    bWaitForMovement |= pp.IsAnimatingTo;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Yields one frame at a time until every block destroy coroutine has lowered the counter back
    /// to zero.
    /// </summary>
    private IEnumerator MatchThree_crWaitForBlocksToDestroy()
    {
        while (m_nNumBlocksBeingDestroyed != 0)
        {
            yield return null;
        }
    }
    /// <summary>
    /// Merges a matched block into its new special pieces. The first special piece's target spot is
    /// the merge point and the score pop position. Matched pieces are set to fly there, the spots
    /// are hit, and the new pieces replace their target spots. The new pieces stay marked as used
    /// until the merge and invincible times pass; then any instant-trigger piece is set off.
    /// </summary>
    private IEnumerator MatchThree_crMergePiecesToSpecialPiece
        (HitInfo hitInfo,
        CBoardAnalyzer.CMatchBlock pBlock,
        SSpecialPiece[] pSpecialPieces, int nNumSpecialPieces,
        List<BoardSpot> pSpots
        )
    {
        BoardSpot bsTarget = null;
        PuzzlePiece ppPrefab = null;
        GameObject spPrefab = null;

        // Setup the correct var to control the location of the pieces merging.
        if (pSpecialPieces.Length > 0 && nNumSpecialPieces > 0)
        {
            CRPair crMatchCenter = pSpecialPieces[0].crTarget;
            bsTarget = GetBoardSpot(crMatchCenter);
            if (bsTarget != null)
            {
                if (bsTarget.transform != null)
                {
                    m_ScoreHandler.setPopPosition(hitInfo.m_ScoreSetID, bsTarget.transform.position);
                }
                ppPrefab = pSpecialPieces[0].ppPrefab;
                spPrefab = pSpecialPieces[0].spPrefab;
                Vector3 vAnimatePiecesDestination = Vector3.zero;
                bool bMergeSpecialPieces = pSpecialPieces[0].bMergeSpecialPieces;

                vAnimatePiecesDestination = bsTarget.localPosition;

                //	Inform the sound manager that a replacement piece is being created.
                ZEventSystem.Raise(new CreateSpecialPieceEvent());

                foreach (BoardSpot bs in pSpots)
                {
                    if (bs.swappable && bs.puzzlePiece)
                    {
                        // Special pieces in the block join the merge only when the block is a
                        // special-piece merge.
                        if (!bs.puzzlePiece.IsSpecialPiece || bMergeSpecialPieces)
                        {

                            // The block's piece type and the special prefab's mod type are
                            // recorded on each piece only when both prefabs are present.
                            if (ppPrefab != null && spPrefab != null)
                            {
                                // This is created from an interaction (i.e match 3, L, T).
                                bs.puzzlePiece.PieceTypeCreatedOnDestruction = pBlock.m_ePieceType;
                                bs.puzzlePiece.PieceModTypeCreatedOnDestruction = spPrefab.GetComponent<PuzzlePieceMod>().m_Type;
                            }

                            //  Animate the pieces toward the bottom-most piece in the blocks, since the bottom-most piece is
                            //  the only one that must merge toward its spot - all other pieces merge to its spot.
                            bs.puzzlePiece.mergeOnDie = true;
                            bs.puzzlePiece.mergeOnDiePosition = vAnimatePiecesDestination;

                            // In a special-piece merge, each piece dies immediately instead of
                            // waiting for the spot hit below.
                            if (bMergeSpecialPieces)
                            {
                                bs.puzzlePiece.Die(false,null);
                            }
                        }
                    }
                }
            }
        }

        // Count how the bonus and adjust the actual labeled count.
        int nTotalCount = 0;
        for (int i = 0; i < pSpots.Count; i++)
        {
            PuzzlePiece pp = pSpots[i].puzzlePiece;
            if (pp == null)
            {
                continue;//Some of the pieces in this match could already have died, a necessary consequence of the startup hint.
            }
            // Each piece counts as 1 plus its splash bonus; for example, four pieces with one
            // bonus of 1 give 5, which at 5 or more adds a layer to a build-on-merge piece.
            int nCount = 1 + pp.splashBonus;
            nTotalCount += nCount;
        }

        // Border will run until the final puzzle piece type is created.
        MatchThree_CreateBorder(pSpots, pBlock);

        // Die normal juice for other pieces.
        HitBoardSpots(pSpots, hitInfo);

        // merge in new special pieces
        for (int i = 0; i < nNumSpecialPieces; i++)
        {
            // Each special piece is placed on its own target spot; if the spot or prefab is
            // missing it is skipped, and its ppCreated is not set here.
            bsTarget = GetBoardSpot(pSpecialPieces[i].crTarget);
            ppPrefab = pSpecialPieces[i].ppPrefab;
            if (bsTarget != null && ppPrefab != null)
            {
                spPrefab = pSpecialPieces[i].spPrefab;

                PuzzlePiece ppNew = ReplacePiece(bsTarget, ppPrefab);
                if (spPrefab != null)
                {
                    ppNew.AttachSpecialPiece( spPrefab);
                }
                
                // make sure to update any special fx that's linked to this piece (jewel color fx, power up fx, etc)
                puzzleLevelData.puzzleLevelGameRes.m_DestroyBlockSettings.m_CreateMergedPieceEffect.PlayPieceEffect(ppNew);

                //  Don't treat merged pieces as merge-on-die pieces
                PuzzlePieceBuildOnMerge Cbuildonmerge = ppNew.GetBuildOnMerge();
                if (Cbuildonmerge != null && nTotalCount >= 5)
                {
                    Cbuildonmerge.TryAddLayer(1);
                }
                // Marked as used so it is not set off while the match splashes; the flag is
                // cleared after the invincible time.
                ppNew.merged = true;
                ppNew.IsUsed = true;
                pSpecialPieces[i].ppCreated = ppNew;
            }
        }

        //  Wait to animate the pieces toward the merge point
        float fAnimatePiecesTime = puzzleLevelData.puzzleLevelGameRes.m_DestroyBlockSettings.m_MergePiecesTime;
        if (fAnimatePiecesTime > 0.0f)
        {
            yield return new WaitForSeconds(fAnimatePiecesTime);
        }

        // Score is flushed only after the merge animation wait, so the pop shows once the pieces
        // have converged.
        m_ScoreHandler.flushScore(hitInfo.m_ScoreSetID);


        // Delay the new special piece hit.
        float fInvincibleTime = puzzleLevelData.puzzleLevelGameRes.m_DestroyBlockSettings.m_MergePieceInvincibleTime;
        if (fInvincibleTime > 0.0f)
        {
            yield return new WaitForSeconds(fInvincibleTime);
        }
        for (int i = 0; i < nNumSpecialPieces; i++)
        {
            PuzzlePiece ppNew = pSpecialPieces[i].ppCreated;
            if (ppNew != null)
            {
                ppNew.IsUsed = false; // It was marked as used while it splashes. But it is not being set off during the match
            }
            // Each instant-trigger piece is hit with a new score set id, which is flushed right
            // after the hit so its score is kept apart from the block's.
            if (pSpecialPieces[i].bInstantTrigger)
            {
                hitInfo.m_ScoreSetID = m_ScoreHandler.getID();
                HitPuzzlePiece(ppNew, hitInfo);
                m_ScoreHandler.flushScore(hitInfo.m_ScoreSetID);
            }
        }
    
    }

    /// <summary>
    /// Returns false for a missing or off-board spot. When not merging special pieces, it also
    /// returns false for a spot holding a build-on-merge piece or a special piece. Every other
    /// spot, including an empty one, can be replaced.
    /// </summary>
    public bool MatchThree_CanBoardSpotBeReplaced(BoardSpot bs, bool bMergeSpecialPieces)
    {
        if (bs == null || bs.offBoard)
        {
            return false;
        }
        if (bs.puzzlePiece != null && bs.puzzlePiece.GetBuildOnMerge() != null && !bMergeSpecialPieces)
        {
            return false;
        }

        if (bs.puzzlePiece != null && bs.puzzlePiece.IsSpecialPiece && !bMergeSpecialPieces)
        {
            return false;
        }

        return true;
    }
}
