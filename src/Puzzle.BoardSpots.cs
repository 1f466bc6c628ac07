/*
 * Builds and queries the puzzle board's layout, and runs the end-of-round sequence.
 * BuildTransports turns the level's transport data into conveyor-belt segments, portals and
 * teleports, then works out the set of fill points where new pieces enter. CalcNextPiece,
 * MakePiece and BuildPiece choose and instantiate pieces. The position helpers convert between
 * column/row pairs and local positions. The input handlers share a hold system, a wait flag and a
 * position queue to decide when touches count. CheckRoundOver starts crStartRoundOver, which
 * suspends the round, plays last call, bonuses and explosions, then shows the result. The lookup
 * helpers map a column/row pair to the flat board list at col + row * cols.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MatchThree;

public partial class Puzzle : MonoBehaviour
{
    /// <summary>
    /// For each transport with at least two data entries, conveyor belts get one belt segment per
    /// cell plus portals wherever the path jumps to a non-adjacent cell, and teleports get a portal
    /// at the first and last cell. Fill points are computed afterwards, because the teleport list
    /// built here decides which cells lose their fill-point status.
    /// </summary>
    private void BuildTransports()
    {
        m_ConveyorBelts = new List<Transport>();
        m_Teleports = new List<Transport>();
        // Counts the portals placed across all transports, and na >> 1 picks the portal color
        // pair. For example, with teleports only, the first uses pair 0 (na 0 becomes 2) and the
        // second uses pair 1 (na 2 becomes 4).
        int na = 0;

        foreach (Transport d in puzzleLevelData.puzzleLevel.m_Transports)
        {
            d.Build();
            if (d.dataSet.Count < 2) //not enough data to make a transport out of it?
                continue;

            switch (d.m_Type)
            {
                case Transport.eTypes.ConveyorBelt:

                    m_ConveyorBelts.Add(d);
                    // Remembers the portal count at the start of this belt, so the exit portal on
                    // the belt's last cell can reuse the belt's starting color index.
                    int n0 = na;

                    //loop over each member of the dataset and build a belt segment for its cell,
                    //plus portals where the belt does not continue into an adjacent cell.
                    foreach (var v in d.dataSet)
                    {
                        var bc = v.boardCell;

                        //mark this cell as a conveyor belt
                        bc.boardSpot.isConveyorBelt = true;

                        // Slot 0 is the direction of an entry portal for this cell and slot 1 that
                        // of an exit portal; notAdjacent means no portal is placed on that side.
                        CRPair.eRelatives[] n = new CRPair.eRelatives[] {CRPair.eRelatives.notAdjacent,
                                                                         CRPair.eRelatives.notAdjacent};
                        CRPair crIn = bc.coordinates - v.prev.boardCell.coordinates; //figure out the direction this entered from
                        CRPair crOut = v.next.boardCell.coordinates - bc.coordinates; //as above, direction this moved in

                        // A path distance over 1 means the next cell is not a neighbour, so the
                        // belt leaves through a portal. Its direction comes from the stored crOut,
                        // or from the entry direction when that is zero.
                        if (crOut.pathDist > 1)
                        {
                            crOut = v.crOut;
                            if (crOut == CRPair.zero)
                                crOut = crIn;

                            n[1] = crOut.Relative();
                        }

                        // Same rule on the entry side. crIn is reassigned inside the condition,
                        // and the entry portal faces the opposite way (-crIn).
                        if (crIn.pathDist > 1)
                        {
                            if ((crIn = v.crIn) == CRPair.zero)
                                crIn = crOut;

                            n[0] = (-crIn).Relative();
                        }
                        CRPair.eRelatives z = crIn.Relative();
                        // Picks one of four belt prefabs from the turn between entry and exit
                        // directions. Equal directions give 0. An exit value 2 above the entry
                        // gives (2>>1)&3 = 1, and one 2 below gives (-2>>1)&3 = 3.
                        int m = ((((int)crOut.Relative() - (int)crIn.Relative()) >> 1) & 3);
                        GameObject y = Prefabber.Build(puzzleLevelData.puzzleLevelGameRes.m_ConveyorBelts[m], transform, true);
                        y.transform.localPosition += bc.localPosition; //translate it to the right place
                        // The segment is rotated by the entry direction after any portal fallback
                        // has replaced crIn.
                        y.transform.localRotation = Quaternion.Euler(0,0,CRPair.GetAngle(z)); //rotate it correctly

                        // Stores the resolved directions, including the fallbacks, on the data
                        // entry.
                        v.SetInOut(crIn, crOut);

                        for (int e = 0; e < n.Length; e++)
                        {
                            CRPair.eRelatives o = n[e];
                            if (o == CRPair.eRelatives.notAdjacent)
                                continue;

                            // na is bumped before its index is taken, so with n0 = 0 the belt's
                            // first portal uses (1>>1) = 0. The last cell's exit uses n0>>1 = 0 as
                            // well, so head and tail share a color index.
                            na++;
                            //switch the colors over so head and tail aren't the same color.
                            //all these polarity checks are to make sure that the entering and exiting portals
                            //are opposite each other.
                            bool bIsLastCellTailEntry = (v == d.dataSet.Last<Transport.data>()) && e == 1;
                            int nIndex = (!bIsLastCellTailEntry ? na : n0) >> 1;

                            // The second argument is true only for the exit slot, so entry and
                            // exit portals of the same index get opposite polarity.
                            GameObject portal = Prefabber.Build(puzzleLevelData.puzzleLevelGameRes.GetPortal(nIndex, e == 1), transform, true);
                            portal.transform.localPosition += bc.localPosition; //translate it to the right place
                            portal.transform.localRotation = Quaternion.Euler(0, 0, CRPair.GetAngle(o)); //rotate it correctly
                        }
                    }

                    continue;

                case Transport.eTypes.Teleport:
                    break;

                default:
                    continue;
            }

            //Building a teleporter is a bit easier - just generate portals at the beginning and the end.
            //They just align by color to one another.
            m_Teleports.Add(d);
            // Teleports take the current pair index and reserve two portal slots, keeping later
            // belts and teleports on fresh indices.
            int nPortalIndex = na >> 1;
            na += 2;
            GameObject entry = Prefabber.Build(puzzleLevelData.puzzleLevelGameRes.GetPortal(nPortalIndex, true), transform, true); //see prefabber for details
            entry.transform.localPosition += d.dataSet[0].boardCell.localPosition; //translate it to the right place
            // The entry portal is turned 180 degrees and the exit portal left at 0, so the two
            // face opposite ways.
            entry.transform.localRotation = Quaternion.Euler(0, 0, 180f); //rotate it correctly
            GameObject exit = Prefabber.Build(puzzleLevelData.puzzleLevelGameRes.GetPortal(nPortalIndex, false), transform, true); //see prefabber for details
            exit.transform.localPosition += d.dataSet.Last<Transport.data>().boardCell.localPosition; //translate it to the right place
            exit.transform.localRotation = Quaternion.Euler(0, 0, 0f); //rotate it correctly
        }

        // First pass: in each column, the cell with the lowest row index that is not passThru
        // becomes a fill point. The break stops the scan at that first cell.
        fillPoints = new HashSet<BoardCell>();

        for (int u = 0; u < cols; u++)
        {
            for (int v = 0; v < rows; v++)
            {
                var bc = GetBoardCell(new CRPair(u, v));
                if (bc.passThru)
                    continue;
                fillPoints.Add(bc);
                break;
            }
        }

        // Cells listed in the level's filler dictionary are added as fill points. They go through
        // SetFillPoint, which also informs the cell.
        foreach (var crKey in puzzleLevelData.fillerDict.Keys) //mark the places pieces can fall
            SetFillPoint(GetBoardCell(crKey), true);

        // Runs after the filler entries, so a teleport exit cell loses fill-point status even when
        // the filler dictionary named it.
        foreach (var t in m_Teleports) //the exit cell of a teleport is not a fill point
        {
            var bc = t.dataSet.Last<Transport.data>().boardCell;
            SetFillPoint(bc, false);
        }

        // The first pass added cells to the set without telling them. This loop notifies every
        // remaining member, iterating over a copy because SetFillPoint writes to the same set.
        foreach (var bc in fillPoints.ToList()) //tell every remaining fill point that it is one
            SetFillPoint(bc, true);
    }

    /// <summary>
    /// Keeps the cell's own flag and the fillPoints set in step; every change of fill-point status
    /// should go through here.
    /// </summary>
    private void SetFillPoint(BoardCell bc, bool bIsFillPoint)
    {
        bc.SetFillPoint(bIsFillPoint);
        if (bIsFillPoint)
            fillPoints.Add(bc);
        else
            fillPoints.Remove(bc);
    }

    /// <summary>
    /// Match prevention is on for setup and shuffle fills, while FTUE is active, or when the
    /// cascade limit asks for it. The actor-chain flag is captured before the cascade-limit OR, so
    /// the cascade limit alone does not set it. When prevention is needed and no board snapshot was
    /// passed in, the shared m_pSimpleBoard is refilled from the live puzzle and fed to the
    /// analyzer before a piece is selected.
    /// </summary>
    private BoardModsAndPiece CalcNextPiece(CRPair crTarget, PieceSetData psd,
                                            CBoardAnalyzer.CSimpleBoard pSimpleBoard, PuzzleLevel.MatchBuilder.eTypes eChainMode)
    {
        //determine if we're preventing a match over there (if so he needs the board data)
        PuzzlePiece pp = null;
        bool bPreventMatch = eChainMode == PuzzleLevel.MatchBuilder.eTypes.setup ||
                             eChainMode == PuzzleLevel.MatchBuilder.eTypes.shuffle ||
                             activeFTUE;
        bool bIsCreateActorChainForFill = bPreventMatch;
        bPreventMatch |= cascadeLimit.preventMatch;

        CBoardAnalyzer pBoardAnalyzer;
        if (bPreventMatch)
        {
            if (pSimpleBoard == null)
            {
                pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
                pSimpleBoard = m_pSimpleBoard;

                m_pSimpleBoard.Fill(this, false);

                pBoardAnalyzer.BuildInitialBoard(pSimpleBoard, true);
            }
        }

        pp = MatchThree_SelectPrefabForFill(crTarget, psd, pSimpleBoard,
                                            bPreventMatch, bIsCreateActorChainForFill);

        return new BoardModsAndPiece(new PuzzlePieceSet.WeightedPiece(pp), psd);
    }

    /// <summary>
    /// Both overloads build the piece and call Setup only when one was built. They return null when
    /// bmp has no piece or is blocked.
    /// </summary>
    public PuzzlePiece MakePiece(CRPair crTarget, BoardModsAndPiece bmp, float fDepth)
    {
        var pp = BuildPiece(bmp);
        if (pp != null)
            pp.Setup(bmp, crTarget, fDepth);
        return pp;
    }

    private PuzzlePiece MakePiece(BoardModsAndPiece bmp)
    {
        var pp = BuildPiece(bmp);
        if (pp != null)
            pp.Setup(bmp, true);
        return pp;
    }

    /// <summary>
    /// Uses the prefab's PuzzlePieceBuilder when it has one, otherwise clones the prefab. The new
    /// object is parked at world z = 100 until Setup positions it.
    /// </summary>
    private PuzzlePiece BuildPiece(BoardModsAndPiece bmp)
    {
        PuzzlePiece pp = bmp.puzzlePiece;
        if (pp == null || bmp.blocked)
            return null;
        var prefab = pp.gameObject;
        GameObject go = null;
        var pieceBuilder = prefab.GetComponent<PuzzlePieceBuilder>();
        if (pieceBuilder != null)
            go = pieceBuilder.MakePiece(transform, true);
        else
            go = Prefabber.Build(prefab, transform, true);
        go.transform.position = Vector3.forward * 100f; //put it way back so it's not seen on first flash - this is hacky.
        return go.GetComponent<PuzzlePiece>();
    }

    /// <summary>
    /// Scales the negated coordinates component-wise by the piece spacing, giving an offset
    /// relative to the board origin rather than an absolute position.
    /// </summary>
    public Vector3 CalcPosOffset(CRPair cr)
    {
        return Vector3.Scale(-cr.asVector, m_PieceSpacing);
    }

    public Vector3 CalcPos(CRPair cr)
    {
        // The Vector2 converts to a Vector3 with z = 0 for the overload below.
        return CalcPos(new Vector2(cr.col, cr.row));
    }

    public Vector3 CalcPos(Vector3 v)
    {
        // Position is (vOffset - v) scaled by spacing. With vOffset (3,4) and spacing (2,2), cell
        // (1,1) lands at (4,6).
        return Vector3.Scale(vOffset - v, m_PieceSpacing);
    }

    /// <summary>
    /// Inverse of CalcPos when vPieceSpacingInv holds the reciprocals of m_PieceSpacing. With the
    /// numbers above, (4,6) gives (3 - 2, 4 - 3) = (1,1), and rounding snaps positions between
    /// cells to the nearest one.
    /// </summary>
    public CRPair LocalPosToCR(Vector2 v)
    {
        var v2 = ((Vector2)vOffset - Vector2.Scale(v, (Vector2)vPieceSpacingInv));

        return new CRPair(Mathf.RoundToInt(v2.x), Mathf.RoundToInt(v2.y));
    }

    /// <summary>
    /// Creates a fresh id and holds input with it. The caller must pass the returned id to
    /// EnableInput to release it.
    /// </summary>
    public Guid HoldInput()
    {
        Guid id = HoldSystem.NewID;
        HoldInput(id);
        return id;
    }

    public void HoldInput(Guid guid)
    {
        // The hold has no time limit. Setting the wait flag and clearing the queue discards drag
        // positions gathered before the hold.
        m_HoldInput.Hold(guid, float.MaxValue);
        m_bStartInputWait = true;
        m_InputQueue.Clear();
    }

    public void EnableInput(Guid guid)
    {
        // Only a hold that actually existed resets the state. The wait flag stays set, so input
        // resumes only when a new touch begins.
        if (m_HoldInput.RemoveHold(guid))
        {
            m_bStartInputWait = true;
            m_InputQueue.Clear();
        }
    }

    private void OnInputStartEvent(InputStartEvent e)
    {
        m_fInputStartTime = Time.time;
        // A new touch clears the wait flag only when no hold is active and no modal dialog is
        // open. Otherwise its moves are ignored until a later touch.
        if (!m_HoldInput.isHeld && !UIGlobal.instance.isModalDialogActive())
            m_bStartInputWait = false;
    }

    private void OnInputMoveEvent(InputMoveEvent e)
    {
        // Moves are queued only after an accepted touch start, and events without position data
        // are skipped.
        if (!m_bStartInputWait && e.posTime != null)
            m_InputQueue.Enqueue(e.posTime.m_vPos);
    }

    private void OnInputStopEvent(InputStopEvent e)
    {
        // Queues a (MinValue, MinValue) position as an end-of-touch marker, unless input is held.
        if (!m_HoldInput.isHeld)
            m_InputQueue.Enqueue(new Vector2(float.MinValue, float.MinValue));
    }

    private void OnInputGestureEvent(InputGestureEvent e)
    {
        // Gesture values outside the m_GestureToDir table, or mapped to notAdjacent, are ignored.
        int nDir = (int)e.gesture;
        if (nDir >= 0 && nDir < m_GestureToDir.GetLength(0))
        {
            CRPair.eRelatives eRelatives = m_GestureToDir[nDir];
            if (eRelatives != CRPair.eRelatives.notAdjacent)
                MatchThree_TrySwipeInDirection(eRelatives);
        }
    }

    private void CheckRoundOver()
    {
        // Does nothing once the round is suspended, so the end sequence cannot be started twice.
        if (roundSuspended) return;

        //while debugging, you don't want to end rounds b/c of moves left.
        bool bCheckMovesAndTime = !TestSetup.get.m_UnlimitedMoves ||
                                  (!get.puzzleLevelData.isCollectibleRound && progressEvent.scoreAchieved);

        if ((bCheckMovesAndTime && (movesEvent.outOfMoves || timerEvent.timedOut)) ||
            ((m_pBossManager != null) && m_pBossManager.IsFailed()) ||
            (progressEvent.IsRoundOver))
        {
            StartCoroutine(crStartRoundOver()); //just like it says
            return;
        }
    }

    private void CheckQuickFailBombDefusePurchase()
    {
        if (roundSuspended) return;

        // Starts the purchase prompt while the flag is set. The coroutine suspends the round, so
        // later calls return early.
        if (m_bQuickFailBombShouldRequestDefusePurchase)
            StartCoroutine(crStartQuickFailBombDefusePurchase());
    }

    System.Collections.IEnumerator crPreEnableNextMove()
    {
        // Waits until no pieces are moving, spreads fire, then raises the pre-move check event. It
        // waits for the event's isDone before running the conveyor belts with it.
        while (anyMoving)
            yield return null;

        var ppe = new PuzzlePreEnableNextMoveCheckEvent();
        SpreadFire(ppe);
        ZEventSystem.Raise(ppe);

        while (!ppe.isDone)         // last batch in there?
            yield return null;

        yield return StartCoroutine(crConveyorBelt(ppe));
    }

    IEnumerator crStartQuickFailBombDefusePurchase()
    {
        // Same lead-in as crStartRoundOver: suspend, pause the timer, wait for the current move
        // event to clear and any reaction toast to end, then pause before showing the popup.
        roundSuspended = true;

        timerEvent.Pause();

        while (moveCompleteEvent != null)
            yield return null;

        ActorManager pActorManager = gameObject.GetComponent<ActorManager>();
        if (pActorManager != null)    // wait for this actor's response to finish
        {
            while (pActorManager.IsReactionToastInProgress())
                yield return null;
        }

        yield return new WaitForSeconds(1.5f);

        m_UIRoundOver = UIPrefabber.Build(Resources.Load(m_UI.m_QuickFailBombDefusePurchasePrefab) as GameObject, null);
        m_DisablePauseMenu = true;
        // Registers the back button handler by name so that backing out of the popup counts as
        // declining the purchase.
        m_sBackButtonFunction.Add("QuickFailBombExtendPurchaseDenied");

        UIGlobal.instance.pushPopup(m_UIRoundOver, false);
    }

    System.Collections.IEnumerator crCheckShuffle(bool bForce = false)
    {
        // Input is held for the whole shuffle and released with the same id afterwards, even when
        // bForce alone triggered it.
        if (MatchThree_NeedsShuffle() || bForce)
        {
            Guid h = HoldInput();
            yield return StartCoroutine(MatchThree_crShuffle(PuzzleLevel.MatchBuilder.eTypes.shuffle));
            EnableInput(h);
        }
    }

    void SpreadFire(PuzzlePreEnableNextMoveCheckEvent ppe)
    {
        // Burning spots and their side neighbours are visited in shuffled order. Burn is tried on
        // non-burning neighbours until one actually catches, then the method returns, so at most
        // one spot ignites per call.
        var bsBurning = from bs in board where bs.isBurning select bs;
        var randBurning = AIUtils.Shuffle(bsBurning.ToList());

        foreach (var bsb in randBurning)
        {
            var bsSides = from bs in BoardSpotsSides(bsb.coordinates) select bs;
            var randSides = AIUtils.Shuffle(bsSides.ToList());
            foreach (var bsNext in randSides)
            {
                if (bsNext.isBurning)
                    continue;
                bsNext.Burn();
                if (bsNext.isBurning) //the fire may not spread due to the whim of the gods.
                    return;           //only spread one at a time that gets to spawn fire.

            }
        }
    }

    void CheckPendingJello()
    {
        // Each spot with pending jello tries to apply it once per call.
        var bsJelloPending = from bs in board where bs.hasPendingJello select bs;
        foreach (BoardSpot bs in bsJelloPending)
            bs.TryApplyPendingJelloMod();
    }

    System.Collections.IEnumerator crStartRoundOver()
    {
        // Suspending first makes CheckRoundOver and the bomb-defuse check return early while the
        // sequence runs.
        roundSuspended = true;

        timerEvent.Pause();

        while (moveCompleteEvent != null)
            yield return null;

        ActorManager pActorManager = gameObject.GetComponent<ActorManager>();
        if (pActorManager != null)    // wait for this actor's response to finish
        {
            while (pActorManager.IsReactionToastInProgress())
                yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // Only a round with its collectibles achieved gets the post-round sequence: goal callback,
        // last call, remaining-move bonuses, end-round explosions and a final fill.
        if (progressEvent.collectiblesAchieved)
        {
            progressEvent.OnGoalAchieved(movesTimeLeft);

            // If we've finished a moves level with no moves left, unlock the 'close call win' achievement
            if (!puzzleLevelData.isTimed && movesEvent != null && movesEvent.movesLeft == 0)
                GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.CloseCallWin);

            isPostRound = true;

            //rebuild pieceSetData, because all keg stuff before this is from puzzle setup and any mod counts on it were decremented during the round
            puzzleLevelData.RebuildPieceSetData();

            MatchThree_SetupBoardPostRound();

            // A placeholder move event is kept non-null during the post-round sequence, so loops
            // that wait for moveCompleteEvent to clear keep waiting. It is raised and cleared once
            // the sequence ends.
            moveCompleteEvent = new PuzzleMoveCompleteEvent(0, false, 0);

            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverLastCall));
            yield return StartCoroutine(crLastCall());

            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverRemainingMoves));

            yield return StartCoroutine(crHandleRemainingMoves());
            yield return StartCoroutine(crBlowUpPieces());
            
            yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));

            if (puzzleLevelData.isCollectibleRound) //in collectibles rounds, grant a completion star.
                progressEvent.BumpToOneStar(); 

            ZEventSystem.Raise(moveCompleteEvent);
            moveCompleteEvent = null;

            isPostRound = false;
        }

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // A quit-fail round ends here with no banner or window, after the sleep timeout has been
        // restored.
        if (progressEvent.quitFail)
        {
            yield break;
        }
        
        if (progressEvent.goalAchieved)
        {
            GameObject uiEOL = UIPrefabber.Build(m_UI.m_EndOfLevelBanner);
            UIObjectiveBanner banner = uiEOL.GetComponent<UIObjectiveBanner>();
            if (banner != null) banner.m_PostWin = true;
            ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverGoalAchieved));
            // Waits for the end-of-level banner object to be destroyed before showing the success
            // window and finalizing the moves count.
            while (uiEOL != null)
                yield return null;

            showSuccessFailWindow();
            movesEvent.FinalizeRound();
            yield break;
        }
        else // we didnt earn it.
        {
            yield return new WaitForSeconds(1f);
            showOutOfMoves();
            yield break;
        }
    }

    private System.Collections.IEnumerator crLastCall()
    {
        // Shows the last-call label and waits for it to be destroyed, only when DoLastCall finds
        // something left to play out.
        if (DoLastCall())
        {
            GameObject UILastCall = UIPrefabber.Build(Resources.Load(m_UI.m_LastCallLabel) as GameObject);
            ZEventSystem.Raise(new RemainingMovesBannerEvent());
            while (UILastCall != null)
                yield return null;
        }
    }

    private bool DoLastCall()
    {
        // True in a moves round with moves remaining, or when any in-view piece is an end-round
        // trigger; timed rounds rely on the second check.
        if (!puzzleLevelData.isTimed && movesEvent.movesLeft > 0)
            return true;
        
        foreach(var pp in inViewPieces)
        {
            if (pp.IsEndRoundTrigger)
                return true;
        }
        return false;
    }

    private System.Collections.IEnumerator crBlowUpPieces()
    {
        while (true)
        {
            // Works on a snapshot list because triggering or queuing pieces can change
            // inViewPieces. Only selectable end-round triggers are used.
            foreach (PuzzlePiece pp in (from pp in inViewPieces where pp.IsEndRoundTrigger && pp.IsSelectable select pp).ToList())
            {
                if (pp.IsSpecialPiece)//if we just did this, we'd risk messing up match accounting...
                    MatchThree_EnqueuePendingPiece(pp);
                else //this is the default case, in which we just hit them
                    TriggerPiece(pp);
            }

            // After each pass, runs a fill while post-move or pending pieces remain, then looks
            // for new triggers. It stops on the first pass that leaves both queues empty.
            if ((m_PostMoveQueue.Count > 0) || (m_pPendingPieces.Count > 0)) //in case we enqueued any pending pieces, deal with them.
                yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill)); //never try to move anything while special pieces are pending.
            else
                break;
        }
    }

    private System.Collections.IEnumerator crHandleRemainingMoves()
    {
        // Moves rounds either hand out the bonus pieces, when takeHandBonus is set and
        // DispensePlayerBonusX succeeds, or add a flat score per move. Both paths then step
        // DispensePlayerBonusXC by hand, forwarding each value it yields.
        if (!puzzleLevelData.isTimed && movesEvent != null) //don't hand out bonuses for playing all the moves of timed rounds
        {
            if (puzzleLevelData.takeHandBonus && (TestSetup.get != null) &&
                DispensePlayerBonusX(movesEvent.movesLeft, Puzzle.BonusType.MoveBonus))
            {
                yield return new WaitForSeconds(0.5f);
                yield return StartCoroutine(MatchThree_crGeneratePlayerBonus());

                IEnumerator handler = DispensePlayerBonusXC(movesEvent.movesLeft, Puzzle.BonusType.MoveBonus, null);//We don't interact with the end state at all so we don't need the instance handle.
                while (handler.MoveNext())
                    yield return handler.Current;
            }
            else//in the case where we don't give out the doggy bags we still need to give out "score" for the remaining moves...
            {
                int numMovesLeft = movesEvent.movesLeft;
                // For example, a reward of 100 with 5 moves left adds 500 points.
                m_ScoreHandler.addScore(ScoreRes.Get.m_MovesLeftReward * numMovesLeft);

                IEnumerator handler = DispensePlayerBonusXC(movesEvent.movesLeft, Puzzle.BonusType.MoveBonus, null);//We don't interact with the end state at all so we don't need the instance handle.
                while (handler.MoveNext())
                    yield return handler.Current;
            }
        }
        else //on the other hand, timed rounds still get bonuses for remaining time
        {
            if (timerEvent != null && (TestSetup.get != null))
            {
                // Mathf.Max of a single value returns that value, so this is min(1, seconds since
                // the move start). The timer is toggled when that is below 1.
                if (Mathf.Max((Mathf.Min(1, Time.timeSinceLevelLoad - movesEvent.timeStart))) != 1)
                {
                    timerEvent.PauseResume();
                }

                // Repeats bonus generation and time-bonus dispensing while the remaining time in
                // milliseconds exceeds that same min(1, elapsed) value, then pauses the timer.
                while (System.TimeSpan.FromSeconds(timerEvent.timeLeft).TotalMilliseconds > Mathf.Max((Mathf.Min(1,Time.timeSinceLevelLoad - movesEvent.timeStart))))
                {
                    yield return StartCoroutine(MatchThree_crGeneratePlayerBonus());
                    IEnumerator handler = DispensePlayerBonusXC(movesEvent.movesLeft, Puzzle.BonusType.TimeBonus, null);
                    while (handler.MoveNext())
                        yield return handler.Current;
                }
                timerEvent.Pause();
            }
        }
        
    }

    private void CalcDepths()
    {
        // Both depths default to 0 when there is no layer manager or a layer is missing.
        m_fPieceDepth = 0f;
        m_fParticleDepth = 0f;

        if (PuzzleLayerManager.get != null)
        {
            //piece depth
            PuzzleLayerManager.LayerInfo pLayer = PuzzleLayerManager.get.GetLayer("piece");
            if (pLayer != null)
                m_fPieceDepth = pLayer.m_depth;

            //particle depth
            pLayer = PuzzleLayerManager.get.GetLayer("particle");
            if (pLayer != null)
                m_fParticleDepth = pLayer.m_depth;
        }
    }

    public float GetPieceDepth()
    {
        return m_fPieceDepth;
    }

    public float GetParticleDepth()
    {
        return m_fParticleDepth;
    }

    private IEnumerator crStartMovesLeftRewardMove(PuzzlePiece rewardPiece, PuzzlePiece targetPiece)
    {
        // Quits without changing anything if either piece is missing or the HUD has no moves
        // display.
        if (rewardPiece == null || targetPiece == null)
        {
            yield break;
        }

        // need the HUD in order to run the animation
        UIGameHUD hud = UIGameHUD.get;
        if (hud == null || hud.m_Moves == null)
        {
            yield break;
        }

        // set up the animation, including animating FROM a clone of the reward piece
        GameObject displayBag = Prefabber.Build(rewardPiece.gameObject);
        if (displayBag == null)
        {
            yield break;
        }
        // Both the real reward piece and its clone start at zero scale; the clone is what the
        // animation moves from the HUD.
        rewardPiece.transform.localScale = Vector3.zero;
        displayBag.transform.localScale = Vector3.zero;
        AnimateToTargetEvent ea = new AnimateToTargetEvent(displayBag,
                                                           hud.m_Moves.transform,
                                                           targetPiece.transform,
                                                           transform,
                                                           AnimateToTargetEvent.eAnimType.HUDToPuzzle_doggybagreward);
        ea.onPuzzle = true;

        // do the animation
        ZEventSystem.Raise(ea);
        while (!ea.done)
        {
            yield return null;

            // On the frame the animation reports reaching its target, the target is scored, given
            // an effect and replaced by the reward piece. The method stops if the target has been
            // destroyed by then.
            if (ea.animationConnector != null &&
                ea.animationConnector.DequeueEvent == "AnimateToTargetReachedTargetEvent")
            {
                if (targetPiece == null)
                {
                    yield break;
                }

                // add the score
                int scoreID = m_ScoreHandler.getID();
                m_ScoreHandler.addScore(ScoreRes.Get.m_MovesLeftReward,
                                        scoreID);
                m_ScoreHandler.flushScore(scoreID, targetPiece.transform.position);

                // do the fancy particle effect (if set up)
                Prefabber.Build(m_PieceReplaceDoggyFX, targetPiece.transform);

                // replace the target piece
                ReplaceInstancedPiece(targetPiece.boardSpot, rewardPiece, GetPieceDepth());
            }
        }

        // Ensure a normal size piece on the board at the end of this
        if (rewardPiece != null)
        {
            // Restores normal scale even when the animation never reported reaching its target.
            rewardPiece.transform.localScale = Vector3.one;
        }
    }
    
    public List<BoardCell> GetBoardCells(CRPair crMin, CRPair crMax)
    {
        List<BoardCell> l = new List<BoardCell>();
        // Cells outside the board are skipped, so a block partly off the edge returns only the
        // in-range cells.
        foreach (var cr in CRPair.BlockSet(crMin, crMax))
        {
            var bc = GetBoardCell(cr);
            if (bc != null)
                l.Add(bc);
        }
        return l;
    }

    //Get by CRPair
    public BoardCell GetBoardCell(CRPair cr)
    {
        // Row-major index. With cols = 8, cell (3,2) is at 3 + 2*8 = 19.
        return (InRange(cr)) ? boardCells[CRPairToIndex(cr)] : null;
    }

    public BoardSpot GetBoardSpot(Vector2 vLocalPos)
    {
        return GetBoardSpot(LocalPosToCR(vLocalPos));
    }

    public BoardSpot GetBoardSpot(int nIndex)
    {
        // Out-of-range indices return null instead of throwing.
        if (nIndex < 0 || nIndex >= board.Count)
            return null;
        return board[nIndex];
    }

    public int CRPairToIndex(CRPair cr)
    {
        return cr.col + cr.row * cols;
    }

    public int CRPairToIndex(ref CRPair cr)
    {
        return cr.col + cr.row * cols;
    }

    public int GetIndex(int nCol, int nRow)
    {
        return nCol + nRow * cols;
    }

    public BoardSpot GetBoardSpot(CRPair cr)
    {
        return (InRange(cr)) ? GetBoardSpotFast(CRPairToIndex(cr)) : null;
    }

    public BoardSpot GetBoardSpot(int nCol, int nRow)
    {
        return (InRange(nCol,nRow)) ? GetBoardSpotFast(GetIndex(nCol, nRow)) : null;
    }

    public BoardSpot GetBoardSpotFast(int nIndex)
    {
        // Does no range check; callers must pass a valid index, or the list access throws.
        return board[nIndex]; //fast, like a regular access function.
    }

    public BoardSpot GetBoardSpotFast(CRPair cr)
    {
        return GetBoardSpotFast(CRPairToIndex(cr));
    }

    public BoardSpot GetBoardSpotFast(ref CRPair cr)
    {
        return GetBoardSpotFast(CRPairToIndex(ref cr));
    }

    public IEnumerable<BoardSpot> GetBoardSpots(CRPair crMin, CRPair crMax)
    {
        foreach (var cr in CRPair.BlockSet(crMin, crMax))
        {
            var bs = GetBoardSpot(cr);
            if (bs != null)
                yield return bs;
        }
    }

    private void SetBoardSpot(BoardSpot bs, CRPair cr)
    {
        // Keeps the list position and the spot's own coordinates in step; both must change
        // together.
        board[CRPairToIndex(cr)] = bs; //in index space.
        bs.SetCoordinates(cr); //in CRPair space
    }

    public PuzzlePiece GetPiece(CRPair cr)
    {
        BoardSpot bs = GetBoardSpot(cr);
        return (bs != null) ? bs.puzzlePiece : null;
    }

    public PuzzlePiece GetPieceFast(CRPair cr)
    {
        // Unlike GetPiece, this assumes cr is in range.
        BoardSpot bs = GetBoardSpotFast(cr);
        return bs.puzzlePiece;
    }

    public bool InRange(CRPair a)
    {
        return InRange(a.col, a.row);
    }
    
    public bool InRange(int nCol, int nRow)
    {
        // Valid columns are 0 to cols-1 and valid rows 0 to rows-1.
        return nCol >= 0 && nRow >= 0 && nCol < cols && nRow < rows;
    }
    
    public bool AtLimit(CRPair crPos)
    {
        // Conveyor-belt cells are never at the limit. Other cells are at the limit when their
        // first fill child is missing, and cells off the board count as at the limit.
        BoardCell bc = GetBoardCell(crPos);
        if (bc != null)
        {
            if (bc.boardSpot.isConveyorBelt)
                return false;
                
            return bc.fillChildren[0] == null; 
        }
        else
            return true; //for some reason, that board cell ain't in range...
    }

    public bool CanFall(CRPair crPos)
    {
        // False on conveyor belts. True when any of the first three fill children exists, and also
        // for cells off the board.
        BoardCell bc = GetBoardCell(crPos);
        if (bc != null)
        {
            if (bc.boardSpot.isConveyorBelt)
                return false;
                
            return (bc.fillChildren[0] != null) || (bc.fillChildren[1] != null) || (bc.fillChildren[2] != null); //if we have any valid fillchildren...
        }
        else
            return true;
    }

    public IEnumerable<PuzzlePiece> PiecesAdjacent(PuzzlePiece p)
    {
        return PiecesAdjacent(p.coordinates);
    }

    public IEnumerable<PuzzlePiece> PiecesAdjacent(CRPair cr)
    {
        // Neighbours come from the m_Relatives offsets. Empty spots and dying pieces are skipped.
        foreach (var v in CRPair.m_Relatives)
        {
            PuzzlePiece pp = GetPiece(v + cr);
            if (pp != null && !pp.IsDying)
                yield return pp;
        }
    }

    public IEnumerable<BoardSpot> BoardSpotsSides(CRPair cr)
    {
        // Uses the m_Sides offsets and skips positions off the board; the index math matches
        // CRPairToIndex.
        foreach (var v in CRPair.m_Sides)
        {
            CRPair temp = v + cr;
            if(InRange(temp))
            {
                BoardSpot board_spot = board[temp.col + temp.row * cols];
                yield return board_spot;
            }
        }
    }

    public IEnumerable<BoardSpot> BoardSpotsAdjacent(CRPair cr)
    {
        foreach (var v in CRPair.m_Relatives)
        {
            CRPair temp = v + cr;
            if (InRange(temp))
            {
                BoardSpot board_spot = board[temp.col + temp.row * cols];
                yield return board_spot;
            }
        }
    }
    
    public IEnumerable<BoardSpot> BoardSpotsWithinDistance(CRPair cr, int nDistance)
    {
        // Walks the square of side 2*nDistance+1 in row-major order, clipped to the board. At
        // (0,0) with distance 1 it yields the 4 spots (0,0), (1,0), (0,1) and (1,1).
        for (int nRow = cr.row-nDistance; nRow <= cr.row+nDistance; ++nRow)
            for (int nCol = cr.col-nDistance; nCol <= cr.col+nDistance; ++nCol)
            {
                if(InRange(nCol,nRow))
                {
                    BoardSpot board_spot = board[nCol + nRow * cols];
                    yield return board_spot;
                }
            }
    }
    
    public IEnumerable<BoardSpot> BoardSpotsOfPieceType(PuzzlePiece.eMatchingPieceType ePieceType)
    {
        // Iterates a copy of allPieces, so callers may change pieces while consuming the results.
        foreach(PuzzlePiece pp in (from pp in allPieces select pp).ToList())
            if(pp.m_MatchingPieceType == ePieceType)
            {
                yield return pp.boardSpot;
            }
    }

    public IEnumerable<BoardSpot> OtherBoardSpotsOfPieceType(BoardSpot bs, PuzzlePiece.eMatchingPieceType ePieceType)
    {
        foreach(PuzzlePiece pp in allPieces.ToList())
            if(pp.m_MatchingPieceType == ePieceType)
            {
                // A null bs excludes nothing; otherwise the given spot is left out.
                if(bs == null || pp.boardSpot != bs) //if we don't pass in anything, we want everything.
                    yield return pp.boardSpot;
            }
    }
    /// <summary>
    /// Yields the spot of each piece in allPieces, so a spot appears only if such a piece sits on
    /// it.
    /// </summary>
    public IEnumerable<BoardSpot> AllBoardSpots()
    {
        foreach (PuzzlePiece pp in allPieces.ToList())
            yield return pp.boardSpot;
    }
}
