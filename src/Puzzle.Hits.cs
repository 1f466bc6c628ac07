/*
 * Resolves hits on the match-three board and runs the powerup tutorial steps. A hit enters through
 * HitBoardSpot, HitPuzzlePiece or one of the batch coroutines. It is first checked against the
 * spot's over-layer, then offered in turn to a layered piece, a build-up piece, a replacement and
 * the delayed-special queue, then to the layers under the piece, and finally it can destroy the
 * piece. Special pieces are set off through crHitSpecialPiece and crSPL, which keep
 * m_nPuzzlePieceHits raised while they run, so crWaitForBoardSpotHits can wait for them. The
 * tutorial coroutines bracket each step with EnableInput and HoldInput on the same hold Guid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Puzzle : MonoBehaviour {

    /// <summary>
    /// Waits until any full powerup sequence has finished, unlocks the tutorial's powerup in the
    /// HUD and raises the unlock event. It then runs the selection step and only finishes when that
    /// step finishes.
    /// </summary>
    IEnumerator crFTUEUnlockAndSelectPowerup(PuzzleFTUESteps ftue, Guid ftueHold, PuzzleFTUESteps ftuePlayOn)
    {
              //First unlock the powerup for the player.
        while (m_FullPowerupSequenceInProgress)
        {
            yield return null;
        }

        // Get the UIPowerup object associated with the powerup we want to unlock
        var powerup = UIGameHUD.get.m_PowerupMap[ftue.m_Powerup];
        // The HUD map is keyed by the step's m_Powerup, so the step must name a powerup that the
        // HUD holds.
        var UIPu = powerup.GetComponent<UIPowerup>();

        // Notify the powerup that it can be unlocked
        UIPu.TryUnlockPresentation();

        UIPowerupUnlockEvent NewPUPresEvent = new UIPowerupUnlockEvent(true);
        ZEventSystem.Raise(NewPUPresEvent);

        yield return StartCoroutine(crFTUESelectPowerup(ftue, ftueHold));
    }

    /// <summary>
    /// Each comma-separated token is parsed as one CRPair. Tokens that give no board spot are
    /// skipped, so only spots that exist are lifted out of the dark.
    /// </summary>
    void UndarkenBoardCoords(string sCoords)
    {
        var tkns = sCoords.Split(',');
        if (tkns.Length == 0)
            return;

        for (int i = 0; i < tkns.Length; i++)
        {
            // For example, "a,b" gives two tokens, and each is parsed on its own.
            var cr = new CRPair(tkns[i]);
            var bs = GetBoardSpot(cr);

            if (null != bs)
                bs.Darken(false);
        }
    }

    /// <summary>
    /// Tutorial step that makes the player pick one powerup. The board is dimmed except for the
    /// listed coordinates, and every HUD powerup except the tutorial one is disabled. The step ends
    /// when a powerup is used, the level quits with a fail, or the tutorial is skipped.
    /// </summary>
    IEnumerator crFTUESelectPowerup(PuzzleFTUESteps ftue, Guid ftueHold)
    {
              //Now show how to select a powerup
        if (m_skipEntireFTUE)
            yield break;
        EnableInput(ftueHold);

        // An empty exception list darkens and disables every piece. The following call then lights
        // only the coordinates the step names.
        DarkenAndDisableAllPiecesExcept(new List<PuzzlePiece>());

        UndarkenBoardCoords(ftue.m_BoardCoords);
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupFTUESelect, true) );

        UIPowerup pTutorialSelectedPowerup = null;
        // Walks the whole map so that every other powerup is switched off explicitly, not just
        // left in its previous state.
        foreach( var pLookup in UIGameHUD.get.m_PowerupMap ) {
            GameObject pPowerupObject = pLookup.Value;
            UIPowerup pPowerup = pPowerupObject.GetComponent<UIPowerup>();

            if ( null != pPowerup ) {
                bool bEnable = false;
                if ( pLookup.Key == ftue.m_Powerup ) {
                    bEnable = true;
                    pTutorialSelectedPowerup = pPowerup;        // Store the powerup I want so I can finger point
                }

                pPowerup.EnableUsage(bEnable);
            }
        }

        // Enable the finger pointing arrow on the powerup
        if ( null != pTutorialSelectedPowerup )
            pTutorialSelectedPowerup.EnableTutorial(true, false);
        

        //Wait for player to select powerup, cancel with existing breakout, or finger to stop pointing
        while (true)
        {
            // Waits a frame before each check, so the exit conditions are tested once per frame.
            yield return null;
            if (progressEvent.quitFail)
                break;
            // While a finishing move plays out, the loop keeps waiting and ignores powerup and
            // skip state.
            if (m_bFinishingMove)
                continue;

            if (m_PowerupInProgress)
            {
                // The FTUE is dismissed only if the active step is still this unlock-and-select
                // step, so a later step's dialog is not closed here.
                if ( (null != activeFTUEStep) && (activeFTUEStep.m_Step == PuzzleFTUESteps.eSteps.unlockAndSelectPowerup) )
                    ZEventSystem.Raise( new DismissFTUE() );
                break;
            }
            else if (m_skipEntireFTUE)
            {
            break;
        }
        }

        // The pointer is removed on every exit path from the loop, including quit and skip.
        if ( null != pTutorialSelectedPowerup )
            pTutorialSelectedPowerup.EnableTutorial( false, false );

        // Matches the EnableInput above with the same Guid, so input is held again once the step
        // ends.
        HoldInput(ftueHold);
    }

    /// <summary>
    /// Tutorial step that guides the player to use the selected powerup on one required piece. It
    /// lights that piece, puts a glow and an arrow on it, and limits powerup targets to the listed
    /// spots. It then waits for a PowerupCancelSelect presentation event, which this step treats as
    /// the piece being chosen.
    /// </summary>
    IEnumerator crFTUEUsePowerup(PuzzleFTUESteps ftue, Guid ftueHold)
    {
        if (m_skipEntireFTUE)
            yield break;

        EnableInput(ftueHold);

        // Here m_BoardCoords is parsed as a single CRPair, and the spot found there is assumed to
        // exist.
        m_pFTUEUsePowerupRequiredPiece = GetBoardSpot(new CRPair( ftue.m_BoardCoords )).puzzlePiece;

        // The hittable set is rebuilt from scratch, so spots from an earlier step do not carry
        // over.
        m_PowerupHittableBoardSpots.Clear();
        foreach (var token in  ftue.m_BoardSpots)
        {
            CRPair pair = new CRPair(token);
            var bs = GetBoardSpot(pair);
            m_PowerupHittableBoardSpots.Add(bs);
        }

        // Collect all the Game Objects associated with the specified puzzle piece
        GameObject goGlow = null;
        // Scans the whole board for the spot holding the required piece. Only that piece is lifted
        // out of the dark and given a glow.
        foreach (var bs in this.board)
        {
            var pp = bs.puzzlePiece;
            if (pp != null && m_pFTUEUsePowerupRequiredPiece == pp)
            {
                pp.boardSpot.Darken(false);
                pp.DisableSelection(false);
                goGlow = hintManager.BuildFTUEGlow(pp);

                // Any arrow left from before is destroyed before a new one is built, so only one
                // arrow instance is ever tracked.
                ZDestroy.Destroy(m_PieceFTUEArrowInstance, 0);
                m_PieceFTUEArrowInstance = Prefabber.Build(Resources.Load(m_UI.m_PieceFTUEArrowPrefab) as GameObject, pp.transform, false, false);
                // The arrow is shrunk to 0.02 of its size and moved 0.3 up and 1.0 along z from
                // the piece's position.
                m_PieceFTUEArrowInstance.transform.localScale = Vector3.one * 0.02f;
                Vector3 oldpos = m_PieceFTUEArrowInstance.transform.position;
                oldpos.z += 1.0f;
                oldpos.y += 0.3f;
                m_PieceFTUEArrowInstance.transform.position = oldpos;
            }
        }


        if ( null != m_pFTUEUsePowerupRequiredPiece && m_pSelectPresentation != null )
            m_pSelectPresentation.SetupForFTUEPiece(m_pFTUEUsePowerupRequiredPiece);

        bool bPuzzlePieceSelected = false;
        // The listener sets a local flag that the wait loop below polls. It is kept in m_EventBank
        // only for the length of this step.
        var ls = ZEventBank.Listener<PuzzlePresentationEvent>( ppe => {
            if ( PuzzlePresentationEvent.types.PowerupCancelSelect == ppe.type )
                bPuzzlePieceSelected = true;
        });
        m_EventBank.Add(ls);


        while (true)
        {
            yield return null;
            if (progressEvent.quitFail)
                break;
            if (m_bFinishingMove)
                continue;

            if (bPuzzlePieceSelected)
                break;

            else if (m_skipEntireFTUE)
                break;
        }

        // Cleanup runs on every exit path. The listener is removed, powerup buttons are enabled
        // again, the board is undimmed, and the glow and arrow are destroyed before input is held.
        m_EventBank.Remove(ls);
        ZEventSystem.Raise( new PowerupButtonEnableEvent(true) );
        DarkenAndDisableAllPieces(false);

        if ( null != m_pFTUEUsePowerupRequiredPiece )
            m_pFTUEUsePowerupRequiredPiece = null;

        ZDestroy.Destroy(goGlow, 0);
        ZDestroy.Destroy(m_PieceFTUEArrowInstance, 0);

        HoldInput(ftueHold);
    }

    /// <summary>
    /// Sends two gameplay analytics events when a puzzle starts. The first carries the session
    /// count with the round type, the level-set/puzzle name pair and the bundle. The second carries
    /// the coin count with lives and fail count, and its third field defaults to movesTimeLeft.
    /// </summary>
    void TrackPuzzleStart()
    {
        TrackCountGameplay(Analytics.nSessions, "start_info", levelInfo.sRoundType, puzzleLevelData.puzzleLevelSet.m_LevelSetResources + ":" + levelInfo.GetCurrentPuzzleName(), puzzleLevelData.puzzleLevel.xmlBundleName);
        TrackCountGameplay(zFriendFlixUser.coins(), "start_state", Game.Get.progressTracking.life.lives.ToString(),levelInfo.failCount.ToString());
    }

    /// <summary>
    /// Returns seconds left on timed levels and moves left otherwise, so the same number can be
    /// reported for either level type.
    /// </summary>
    public int movesTimeLeft
    {
        get { return puzzleLevelData.isTimed ? timerEvent.timeLeft : movesEvent.movesLeft; }
    }

    #region Analytic Calls

    /// <summary>
    /// Sends a "gameplay" count event tagged with user level and puzzle ID. If get returns a
    /// puzzle, both come from its level data and a missing s3 becomes movesTimeLeft. If not, s3
    /// stays as passed, the level is the last completed level, and the ID is the saved PuzzleID
    /// plus one.
    /// </summary>
    static public void TrackCountGameplay(int n, string sName, string s1 = null, string s2 = null, string s3 = null)
    {
        string sUserLevel;
        string sPuzzleID;
        Puzzle p = get; 
        if (p != null)
        {
            s3 = s3 ?? p.movesTimeLeft.ToString();
            sUserLevel = p.puzzleLevelData.sLevel;
            sPuzzleID = p.puzzleLevelData.sPuzzleID;
        }
        else
        {
            // For example, a saved PuzzleID of 7 reports puzzle 8. A missing key reads as 0 and
            // reports 1.
            int n1 = LocalSaveData.getInt("PuzzleID", 0) + 1;      // Maximum puzzle we could see, but never saw
            sPuzzleID = n1.ToString();
            sUserLevel = zFriendFlixUser.lastCompletedLevel.ToString();
        }

        Analytics.TrackCount("gameplay", n, sUserLevel, sName, s1, s2, s3, sPuzzleID);
    }

    #endregion

    /// <summary>
    /// Spreads a direct hit on p to the four-way neighbours of its board spot. Neighbours whose
    /// piece is destroyed by adjacent hits take nNumHits full hits, and all other neighbours take a
    /// SideHit scaled by p's splash bonus. Hits that are already indirect stop here, so the spread
    /// never chains past one ring.
    /// </summary>
    void HitSides(PuzzlePiece p, HitInfo hitInfo, int nNumHits)
    {
        PuzzlePieceMod.DestList destList = hitInfo.m_destList;
        // A destruction list whose spl does not destroy adjacent blockers turns off side hits
        // completely.
        if ( null != destList && null != destList.spl && !destList.spl.m_DestroyAdjacentBlockers )
            return;

        bool bIndirectHit = hitInfo.m_bIndirectHit;
        if (!bIndirectHit)
        {
            // The clone is marked indirect and records p as its source. BoardSpotHit and
            // PuzzlePieceHit then size their hit count from p's splash bonus and skip under-layer
            // hits.
            HitInfo hitInfoClone = new HitInfo(hitInfo);
            hitInfoClone.m_bIndirectHit = true;
            hitInfoClone.m_ppIndirectHit = p;

            BoardSpot bs = p.boardSpotNearest;
            if (p.boardSpotNearest == null)
            {
                // A piece between spots, such as one still falling, is placed by its local
                // position, clamped to the board range. If that gives no spot, there is nothing to
                // spread to.
                CRPair cr = LocalPosToCR((Vector2)p.transform.localPosition);
                cr.row = Mathf.Clamp(cr.row, 0, rows);
                cr.col = Mathf.Clamp(cr.col, 0, cols);
                bs = GetBoardSpot(cr);

                if (bs == null)
                    return;
            }
            foreach (BoardSpot bsSide in BoardSpotsSides(bs.coordinates))
            {
                if (bsSide.puzzlePiece != null && bsSide.puzzlePiece.IsAvailable && bsSide.puzzlePiece.DestroyOnAdjacentHits)
                {
                    for (int i = 0; i < nNumHits; ++i)
                        HitBoardSpot(bsSide, hitInfoClone);
                }
                else
                {
                    // For example, a source with splashBonus 2 gives each side a SideHit of
                    // strength 3.
                    bsSide.SideHit(p, p.splashBonus + 1);
                }
            }
        }
    }

    void PuzzlePieceKill(PuzzlePiece p, HitInfo hitInfo, int nNumHits)
    {   // Hit one piece with one DestructionRound specified

        // Dead, dying or unremovable pieces are ignored, so a piece hit by several sources in one
        // round dies only once.
        if ( p == null || p.IsDying || ! p.IsRemovable )
            return;

        PuzzlePieceMod.DestList destList = hitInfo.m_destList;
        p.Die(false, destList );        
    }

    /// <summary>
    /// Fire-and-forget: the hit runs as its own coroutine, and callers that need completion must
    /// wait on board or piece state.
    /// </summary>
    public void HitBoardSpot(BoardSpot bs, HitInfo hitInfo)
    {
        StartCoroutine(BoardSpotHit(bs, hitInfo));
    }

    public void HitPuzzlePiece(PuzzlePiece pp, HitInfo hitInfo)
    {
        StartCoroutine( PuzzlePieceHit(pp, hitInfo) );
    }

    void PlayPiecePop(PuzzlePiece pp)
    {
        puzzleLevelGameRes.m_DestroyPieceSettings.m_defaultDestroyPieceEffect.PlayPieceEffect(pp, null, null, null );
    }

    /// <summary>
    /// Resolves one hit on a board spot. A direct hit counts once plus one extra for each piece
    /// multiplied on the spot. An indirect hit counts once plus its source piece's splash bonus.
    /// That count is passed to every layer the hit reaches.
    /// </summary>
    IEnumerator BoardSpotHit(BoardSpot bs, HitInfo hitInfo )
    {
        int nChainPos = hitInfo.m_nChainPos;
        PuzzlePieceMod.DestList destList = hitInfo.m_destList;
        bool bForceHit = hitInfo.m_bForceHit;

        bool bIndirectHit = hitInfo.m_bIndirectHit;

        // For example, multiplyPieceCount 2 with one piece on the spot gives 1 + 2 * 1 = 3 hits.
        int nNumHits = 1 + bs.multiplyPieceCount * bs.piecesOnBoardspot.Count;
        if (bIndirectHit)
        {
            nNumHits = 1 + hitInfo.m_ppIndirectHit.splashBonus;
        }

        // A spot that HitCheck reports for this destruction list is skipped unless the hit is
        // forced, which stops the same list from hitting one spot twice.
        if ( bs.HitCheck(destList) && ! bForceHit )
        {
            yield break;
        }

        // When the over-piece layer absorbs the hit, the piece is untouched, but any replace mod
        // the hit carries still fires on the spot.
        if (!bs.TryHitOverPiece(hitInfo, nNumHits))
        {
            TryFireReplaceMod(bs, hitInfo);
            yield break;
        }

        // Stamps the spot with the current destruction round before triggers run.
        bs.hitDestructionRound = get.destructionRound;
        bool bInChain = (0 < nChainPos);

        bool bCanHitPiece = bs.CanHitPiece();

        PreRemoveTrigger(bs, bInChain);
        if (bCanHitPiece || bForceHit)
        {
            // The piece list is copied because the handling below can remove or replace pieces on
            // the spot.
            var pPieceList = bs.piecesOnBoardspot.ToList();

            if ( null != hitInfo.m_pieceEffect ) {
                Color color = hitInfo.m_pieceEffectColor;
                // The effect takes the first piece's FX colour when there is one and falls back to
                // the hit's colour on an empty spot.
                if ( 0 < pPieceList.Count )
                    color = pPieceList[0].m_FXColor;

                hitInfo.m_pieceEffect.PlayBoardSpotEffect(
                    bs,
                    color, 
                    destList,
                    PuzzlePiece.eMatchingPieceType.none, null, null
                    );
            }

            PuzzlePiece p = null;
            if ( 0 < pPieceList.Count )
                p = pPieceList[0];
            if (p != null)
            {
                // Attractors and blocked, unavailable or already triggered pieces stop the whole
                // hit, including the layers under them.
                if (!PuzzlePieceCanBeHit(p, hitInfo))
                {
                    yield break;
                }

                var bDestroyPiece = true;
                // Under-layers are hit only by direct hits, so a side hit spread by HitSides never
                // reaches ice or frosting under a neighbour.
                var bHitUnderPiece = !hitInfo.m_bIndirectHit;
                var bFrostUnderPiece = !hitInfo.m_bIndirectHit;
                // The first handler that accepts the hit decides the outcome. A layered piece
                // absorbs everything. A build-up piece still lets the hit go under unless it
                // DoesNotSwap. A replacement keeps under-hits. An enqueued special blocks the
                // under-hit but may still frost.
                if (TryAddLayer(p, nNumHits))
                {
                    TryFireReplaceMod(bs, hitInfo);
                    bDestroyPiece = false;
                    bHitUnderPiece = false;
                    bFrostUnderPiece = false;
                }
                else if (TryBuildUpPiece(p, nNumHits, hitInfo))
                {
                    TryFireReplaceMod(bs, hitInfo);
                    bDestroyPiece = false;
                    bHitUnderPiece &= ! p.DoesNotSwap;
                    bFrostUnderPiece &= ! p.DoesNotSwap;
                }
                else if (TryReplacePiece(p, bs, hitInfo))
                {
                    bDestroyPiece = false;
                }
                else if (TryEnqueueSpecialPiece(p, hitInfo))
                {
                    bDestroyPiece = false;
                    bHitUnderPiece = false;
                }

                if (bHitUnderPiece)
                {
                    // Frosting happens only if the hit got through both under-layers, or if no
                    // under-hit was tried.
                    bFrostUnderPiece &= TryHitUnderBoardSpot(bs, hitInfo, nNumHits);
                }
                if (bFrostUnderPiece)
                {
                    TryFrostUnderBoardSpot(bs, hitInfo, nNumHits);
                }
                if (bDestroyPiece)
                {
                    TryDestroyPiece(p, bs, hitInfo, nNumHits);
                }

                yield break;
            }

            // On an empty spot, only a direct hit that asks for it reaches the under-layers and
            // frosting.
            if (hitInfo.m_FrostEmptySpaces && !hitInfo.m_bIndirectHit)
            {
                var bFrost = TryHitUnderBoardSpot(bs, hitInfo, nNumHits);
                if (bFrost)
                {
                    TryFrostUnderBoardSpot(bs, hitInfo, nNumHits);
                }
            }
        }
    }

    /// <summary>
    /// Resolves a hit aimed at a piece rather than a spot, using the spot the piece sits on. The
    /// hit count is once plus the piece's own splash bonus, or its source's bonus when the hit is
    /// indirect. Unlike BoardSpotHit, it does not check HitCheck, and it lets indirect hits reach
    /// the under-layers.
    /// </summary>
    IEnumerator PuzzlePieceHit(PuzzlePiece p, HitInfo hitInfo, bool musthit = false)
    {
        int nChainPos = hitInfo.m_nChainPos;
        PuzzlePieceMod.DestList destList = hitInfo.m_destList;
        bool bForceHit = hitInfo.m_bForceHit;
        bool bIndirectHit = hitInfo.m_bIndirectHit;
        bool bReplace = (PuzzlePieceMod.eTypes.invalid != hitInfo.m_replaceModType);

        int nNumHits = 1 + p.splashBonus;      // 1 for this hit, + one for each bonus
        if (bIndirectHit && (null != hitInfo.m_ppIndirectHit))
        {
            nNumHits = 1 + hitInfo.m_ppIndirectHit.splashBonus;
        }

        // Rejected pieces end the hit before any over-layer or replace mod is touched.
        if (!PuzzlePieceCanBeHit(p, hitInfo, musthit))
        {
            yield break;
        }

        BoardSpot bs = p.boardSpot;
        // A piece with no board spot, such as one in motion, cannot be hit.
        if (bs == null)
        {
            yield break;
        }

        bool bCanHitPiece = bs.CanHitPiece();
        if (!bs.TryHitOverPiece(hitInfo, nNumHits))
        {
            TryFireReplaceMod(bs, hitInfo);
            yield break;
        }

        bs.hitDestructionRound = get.destructionRound;
        bool bInChain = (0 < nChainPos);

        PreRemoveTrigger(p.boardSpot, bInChain);
        if (bCanHitPiece || bForceHit)
        {
            bool bDestroyPiece = true;
            var bHitUnderPiece = true;
            var bFrostUnderPiece = true;
            if (TryAddLayer(p, nNumHits))
            {
                TryFireReplaceMod(bs, hitInfo);
                bDestroyPiece = false;
                bHitUnderPiece = false;
                bFrostUnderPiece = false;
            }
            else if (TryBuildUpPiece(p, nNumHits, hitInfo))
            {
                TryFireReplaceMod(bs, hitInfo);
                bDestroyPiece = false;
                bHitUnderPiece &= !p.DoesNotSwap;
                bFrostUnderPiece &= !p.DoesNotSwap;
            }
            else if (TryReplacePiece(p, bs, hitInfo))
            {
                bDestroyPiece = false;
            }
            else if (TryEnqueueSpecialPiece(p, hitInfo))
            {
                bDestroyPiece = false;
                bHitUnderPiece = false;
            }

            if (bHitUnderPiece)
            {
                bFrostUnderPiece &= TryHitUnderBoardSpot(bs, hitInfo, nNumHits);
            }
            if (bFrostUnderPiece)
            {
                TryFrostUnderBoardSpot(bs, hitInfo, nNumHits);
            }

            if (bDestroyPiece)
            {
                // The piece effect plays only when the piece is actually going to be destroyed, so
                // absorbed or enqueued hits show no pop.
                if (hitInfo.m_pieceEffect != null)
                {
                    hitInfo.m_pieceEffect.PlayPieceEffect(p, destList, null, null);
                }
                TryDestroyPiece(p, bs, hitInfo, nNumHits, musthit);
            }
        }
    }

    /// <summary>
    /// Builds the powerup mod prefab for the hit's replace mod type under the spot and queues it as
    /// a pending special piece. A type with no mod prefab does nothing, so it is safe to call for
    /// hits that carry no replace mod.
    /// </summary>
    void TryFireReplaceMod(BoardSpot bs, HitInfo hitInfo)
    {
        var replacePieceType = hitInfo.m_replacePieceType;
        var replaceModType = hitInfo.m_replaceModType;
        var nCount = hitInfo.m_nReplaceModCount;

        var goMod = PuzzlePieceMod.GetPowerupMod( replaceModType );
        if (null != goMod)
        {
            var goSpecial = Prefabber.Build(goMod, bs.transform, false, false);
            var sp = goSpecial.GetComponent<SpecialPiece>();
            var ppm = goSpecial.GetComponent<PuzzlePieceMod>();
            ppm.SetBoardSpot(bs);
            MatchThree_EnqueuePendingSpecialPiece(sp);
        }
    }

    /// <summary>
    /// Swaps the hit piece for a prefab of the hit's replace piece type, carrying the replace mod,
    /// and queues the new piece. It returns false when no replacement applies, so the caller moves
    /// on to the next handler.
    /// </summary>
    bool TryReplacePiece(PuzzlePiece pp, BoardSpot bs, HitInfo hitInfo)
    {
        var replacePieceType = hitInfo.m_replacePieceType;
        if (replacePieceType == PuzzlePiece.eMatchingPieceType.none)
            return false;

        var replaceModType = hitInfo.m_replaceModType;
        var nCount = hitInfo.m_nReplaceModCount;

        var goPP = Game.Get.levelSetPrefabs.getPiecePrefab(replacePieceType, replaceModType);
        if (null == goPP)
            return false;

        var pPPNew = goPP.GetComponent<PuzzlePiece>();
        if (null == pPPNew)
            return false;

        // A piece that can only be destroyed when fully built is kept. Its mod is fired on the
        // spot instead, and false lets the hit go on to enqueue or destroy it.
        if (pp.IsDestroyOnlyWhenFullyBuilt)
        {
            TryFireReplaceMod(bs, hitInfo);
            return false;
        }

        var pRepPP = get.ReplacePiece(pp, pPPNew);
        var bop = pRepPP.GetBuildOnMerge();
        // The new piece already has one layer, so nCount - 1 more are added. For example, a count
        // of 3 adds 2.
        if (null != bop)
            bop.TryAddLayer(nCount-1);

        var goMod = PuzzlePieceMod.GetPowerupMod(replaceModType);
        if (null != goMod)
        {
            pRepPP.AttachSpecialPiece(goMod);
            // Only a piece that received a mod is marked BreakFromCase.
            pRepPP.BreakFromCase = true;
        }

        MatchThree_EnqueuePendingPiece(pRepPP, false);

        return true;
    }

    /// <summary>
    /// m_nPuzzlePieceHits is raised and lowered around every crHitSpecialPiece run, so this wait
    /// also covers special pieces that are still going off.
    /// </summary>
    IEnumerator crWaitForBoardSpotHits()
    {
        // This waits while either counter is non-zero, so it returns only once both
        // reach zero.
        while ((0 != m_nBoardSpotHits) || (0 != m_nPuzzlePieceHits))
            yield return null;

        yield break;
    }


    /// <summary>
    /// Rejects null, unavailable, blocked and already triggered special pieces. An attractor
    /// accepts only targeted or delayed hits.
    /// </summary>
    bool PuzzlePieceCanBeHit(PuzzlePiece pp, HitInfo hitInfo, bool bMustHit = false)
    {
        if (pp == null || !pp.IsAvailable || pp.IsBlocked || (pp.specialPieceLogicMod && pp.specialPieceLogicMod.triggered))
        {
            return false;
        }

        if (pp.Attractor && !hitInfo.m_bTargetedHit && !hitInfo.m_bDelayedHit)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Pieces without a layered component never absorb a hit. Otherwise the component decides
    /// whether nCount hits are taken as layers.
    /// </summary>
    bool TryAddLayer(PuzzlePiece pp, int nCount)
    {
        PuzzlePieceLayered ppl = pp.GetLayered();
        if (ppl == null)
        {
            return false;
        }

        return ppl.TryAddLayer(nCount);
    }

    /// <summary>
    /// A build-up piece grows by exactly one layer per accepted hit, whatever nCount is. It accepts
    /// only hits from a match, unless it builds on any hit. A successful build also spreads side
    /// hits with the full count.
    /// </summary>
    bool TryBuildUpPiece(PuzzlePiece pp, int nCount, HitInfo hitInfo)
    {
        PuzzlePieceBuildOnMerge buildOnMerge = pp.GetBuildOnMerge();
        if (buildOnMerge != null)
        {
            var bCanBuild = hitInfo.m_bHitFromMatch || buildOnMerge.ShouldBuildOnAnyHit();
            if ( bCanBuild && buildOnMerge.TryAddLayer(1))
            {
                ZEventSystem.Raise( new PuzzlePieceBuild(pp) );
                HitSides(pp, hitInfo, nCount);    // Hit sides to destroy ice
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A delay-trigger special hit by a non-delayed hit is queued instead of set off. It goes off
    /// now only when the hit asks for an instant trigger and its settings do not force queueing.
    /// </summary>
    bool TryEnqueueSpecialPiece(PuzzlePiece pp, HitInfo hitInfo)
    {
        if ( pp.IsSpecialPiece && !hitInfo.m_bDelayedHit && pp.specialPieceLogic.m_DelayTrigger )
        {
            if ( !hitInfo.m_bInstantTriggerSpecialPieces || (pp.specialPieceSettings != null && pp.specialPieceSettings.m_AlwaysEnqueue) )
            {
                MatchThree_EnqueuePendingPiece(pp, false);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the destruction list's die mode, scores the piece, adds its extra time and counts it
    /// toward move goals. It then either kills the piece or sets it off as a special.
    /// </summary>
    void TryDestroyPiece(PuzzlePiece pp, BoardSpot bs, HitInfo hitInfo, int nNumHits, bool mustHit = false)
    {

        PuzzlePieceMod.DestList destList = hitInfo.m_destList;

        PuzzlePieceApplySPL(pp, destList);

        m_ScoreHandler.scorePiece(pp, hitInfo.m_ScoreSetID);
        timerEvent.AdjustTimeLimit(pp.extraTime);
        movesEvent.AddPieceScored(1);
        // A special piece with a splash bonus, under the multiply-powerups setting, is reused
        // rather than killed. It skips side hits and is marked DoublerException.
        var bMultipliable = (splashBonusConfig.m_MultiplyPowerups && (0 < pp.splashBonus) && pp.IsSpecialPiece);
        if (bMultipliable)
        {
            pp.DoublerException = true;
        }
        if (!bMultipliable)
        {
            HitSides(pp, hitInfo, nNumHits);    // Hit sides to destroy ice
        }

        // Direct-hit instant specials run their logic first and are killed afterwards by
        // crHitSpecialPiece. All other pieces are handled straight away.
        if (pp.IsDirectHitInstantTrigger)
        {
            StartCoroutine( crHitSpecialPiece(pp,bs, hitInfo, nNumHits, bMultipliable, mustHit));
        }
        else
        {
            TryKillPiece(pp, hitInfo, nNumHits, bMultipliable, false);
        }
    }

    /// <summary>
    /// Returns true only when the piece was killed. A reused piece instead loses one board-spot
    /// bonus and, with instant multiply on, is queued again as pending.
    /// </summary>
    bool TryKillPiece(PuzzlePiece pp, HitInfo hitInfo, int nNumHits, bool bReuse, bool bSkipPiecePop)
    {
        if ( !bReuse )
        {
            if ( ! bSkipPiecePop )
                PlayPiecePop(pp);

            PuzzlePieceKill(pp, hitInfo, nNumHits);
            return true;
        }

        pp.ReduceBoardSpotBonus(1);

        if ( splashBonusConfig.m_InstantMultiplyPowerups )
            MatchThree_EnqueuePendingPiece(pp, true);

        return false;
    }

    /// <summary>
    /// Hits the first under-layer and, only if that lets the hit through, the second. The spot is
    /// asked to reveal either way. The result says whether the hit passed both layers.
    /// </summary>
    bool TryHitUnderBoardSpot(BoardSpot bs, HitInfo hitInfo, int nNumHits)
    {
        var bFrost = bs.TryHitUnderPiece(hitInfo, nNumHits);
        if (bFrost)
        {
            bFrost = bs.TryHitUnderUnderPiece(hitInfo, nNumHits);
        }
        bs.TryReveal();
        return bFrost;
    }

    /// <summary>
    /// Always returns true, whatever the frosting does.
    /// </summary>
    bool TryFrostUnderBoardSpot(BoardSpot bs, HitInfo hitInfo, int nNumHits)
    {
        bs.TryFrostUnderPiece(hitInfo, nNumHits);
        return true;
    }

    /// <summary>
    /// Does nothing without a destruction list that has spl. Its die-mode override is applied
    /// directly, and only to non-special pieces. The list's own override is then offered to the
    /// piece through AttemptChangeDieMode.
    /// </summary>
    void PuzzlePieceApplySPL(PuzzlePiece pp, PuzzlePieceMod.DestList destList)
    {
        if ((null != destList) && (null != destList.spl))
        {
            var spl = destList.spl;
            if ((GlobalLogic.DieMode.ForceNone != spl.m_DieModeOverride) && !pp.IsSpecialPiece)        // Normal (NULL) PPs do not have dieModes
            {
                pp.m_DieMode = spl.m_DieModeOverride;
            }
            if (GlobalLogic.DieMode.ForceNone != destList.dieModeOverride)
            {
                pp.AttemptChangeDieMode(destList.dieModeOverride);
            }
        }
    }



    /// <summary>
    /// Keeps m_nPuzzlePieceHits and the piece's IsHit raised while its special logic runs, so
    /// waiters see it as busy. The kill afterwards skips the pop effect.
    /// </summary>
    IEnumerator crHitSpecialPiece(PuzzlePiece pp, BoardSpot bs, HitInfo hitInfo, int nNumHits, bool bReuse, bool mustHit = false)
    {
        m_nPuzzlePieceHits++;
        pp.IsHit = true;
        yield return StartCoroutine( crSPL(pp.specialPieceLogicMod, bReuse, hitInfo, mustHit) );
        TryKillPiece(pp, hitInfo, nNumHits, bReuse, true );
        pp.IsHit = false;
        m_nPuzzlePieceHits--;
        yield break;
    }

    /// <summary>
    /// Pairs spots and hit infos by index, so bsl needs at least as many entries as hitInfos.
    /// Starts are spread over frames once twelve have been started.
    /// </summary>
    IEnumerator crHitBoardSpots(List<BoardSpot> bsl, HitInfo[] hitInfos)
    {
        int nMaxPerFrame = 12;
        int nHitThisFrame = 0;

        for (int i = 0; i < hitInfos.Length; ++i)
        {
            StartCoroutine(BoardSpotHit(bsl[i], hitInfos[i]));
            nHitThisFrame++;
            if (nHitThisFrame >= nMaxPerFrame)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Holds refilling on the listed spots, starts one shared hit on each, and waits until none
    /// reports IsHit before refilling is released.
    /// </summary>
    IEnumerator crHitBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo)
    {
        int nMaxPerFrame = 12;
        int nHitThisFrame = 0;

        HoldFillForSpots(bsl);

        for (int i = 0; i < bsl.Count; ++i)
        {
            StartCoroutine(BoardSpotHit(bsl[i], hitInfo));
            nHitThisFrame++;
            if (nHitThisFrame >= nMaxPerFrame)
            {
                yield return null;
            }
        }
        while (AreAnyBoardSpotsHit(bsl))
        {
            yield return null;
        }

        ReleaseFillForSpots(bsl);
    }

    bool AreAnyBoardSpotsHit(List<BoardSpot> bsl)
    {
        for (int i = 0; i < bsl.Count; ++i )
        {
            if (bsl[i].IsHit)
                return true;
        }
        return false;
    }

    IEnumerator crHitPuzzlePieces(List<PuzzlePiece> ppl, HitInfo[] hitInfos)
    {
        int nMaxPerFrame = 12;
        int nHitThisFrame = 0;

        for (int i = 0; i < hitInfos.Length; ++i)
        {
            StartCoroutine(PuzzlePieceHit(ppl[i], hitInfos[i]));
            nHitThisFrame++;
            if (nHitThisFrame >= nMaxPerFrame)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Starts every hit in the same frame and skips null entries. It does not wait for the hits to
    /// finish.
    /// </summary>
    void HitPuzzlePieces(List<PuzzlePiece> ppl, HitInfo hitInfo)
    {
        foreach (PuzzlePiece pp in ppl)
        {
            if (pp != null)
                StartCoroutine(PuzzlePieceHit(pp, hitInfo));
        }
    }

    /// <summary>
    /// Runs the logic of a special piece mod. The mod is taken off the pending queue first, so it
    /// cannot go off twice. A SpecialPiece component is hit directly and waited on. Any other mod
    /// builds and processes a destruction list itself.
    /// </summary>
    IEnumerator crSPL(PuzzlePieceMod ppm, bool bReuse, HitInfo hitInfo, bool musthit = false)
    {
        if (ppm == null || ppm.specialPieceLogic == null)
            yield break;

        // Each run uses one reuse from the mod.
        ppm.reuseCount--;

        PuzzlePiece pp = ppm.puzzlePiece;

        var sp = ppm.GetComponent<SpecialPiece>();
        if ((null != get) && (null != sp))
        {
            get.MatchThree_RemovePendingSpecialPiece(sp);
        }

        // Waits until the piece has settled on a nearest spot, the mod has been triggered, or the
        // piece is gone.
        while (pp != null && pp.boardSpotNearest == null && ! ppm.triggered)
            yield return null;

        if ( sp != null ) {
            BoardSpot bs = null;

            // Without a piece, the spot is found from the mod's own local position.
            if ( pp == null )
                bs = GetBoardSpot( (Vector2)ppm.transform.localPosition );
            else
                bs = pp.boardSpotNearest ?? pp.boardSpot;

            // The special waits for its previous activation to end before it is hit again; that
            // activation may have ended with the mod destroyed, and then there is nothing to hit.
            while ( sp.isActive )
                yield return null;
            // Unity's null check becomes true once the component has been destroyed.
            if ( sp == null )
                yield break;
      

            sp.Hit(bs, pp, ppm, this, 
                hitInfo.m_bInstantTriggerSpecialPieces,
                bReuse, hitInfo );
      
            // Waits while the special still reports that it is waiting for its trigger, or until
            // it is destroyed.
            while ( null != sp && sp.waitForTrigger )
                yield return null;
        }
        else {
            int scoreID = 0;

            // A score set ID preset on the piece is used once and cleared. Without one, a new ID
            // is taken from the score handler.
            if ( ppm.getPuzzlePiece != null ) {
                scoreID = ppm.getPuzzlePiece.presetScoreSetID;
                ppm.getPuzzlePiece.presetScoreSetID = 0;
            }

            if ( scoreID == 0 )
                scoreID = m_ScoreHandler.getID();

      
            m_ScoreHandler.setPopPosition( scoreID, ppm.transform.position );


            // The list is built with the reuse flag and the hit's frosting spread, and is tagged
            // with the score ID so its pops score under one set.
            PuzzlePieceMod.DestList destList = ppm.MakeDestList(bReuse, hitInfo.m_bSpreadFrosting);
            destList.scoreSetID = scoreID;

            // Piece subscaribe themselves after flowfill, but mods haven't gone through flowfill yet.  For now set IN/OUT stuff here.
            destList.BuildPPList(false);


            ZEventSystem.Raise( new PuzzlePieceModActivatedEvent( pp != null ? pp.boardSpot : null, ppm.m_Type ) );

            switch ( destList.ppmType )
            {
                // Fun effects
                case PuzzlePieceMod.eTypes.ReplaceColorBomb:
                    // Colour-bomb replacement pauses 0.75 seconds before its list is processed.
                    yield return new WaitForSeconds( .75f );
                    break;
                case PuzzlePieceMod.eTypes.JamCreator:
                {
                    // Jam is added only when the mod itself is a jam creator sitting on a piece
                    // that has a spot.
                    if ( ppm.m_Type == PuzzlePieceMod.eTypes.JamCreator && pp != null && pp.boardSpot != null )
                        pp.boardSpot.AddJam(); 
                    break;
                }
            }

            // A list already processed elsewhere is not processed again.
            if ( ! destList.processed )
            {
                yield return StartCoroutine(
                    ProcessDestructionList( destList, hitInfo.m_bInstantTriggerSpecialPieces )
                    );

                if (bReuse)
                {   //Needed for Match3 Eqv.
                    ppm.destroyedByPieceType = PuzzlePiece.eMatchingPieceType.none;
                }
            }

            // After a final use, the mod's object is destroyed unless it is itself a puzzle piece,
            // which is left for the piece's own death to remove.
            if ( null != ppm && ! bReuse && null != ppm.gameObject && null == ppm.gameObject.GetComponent<PuzzlePiece>() )
                ZDestroy.Destroy( ppm.gameObject );
        }
    }

}
