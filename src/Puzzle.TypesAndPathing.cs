/*
 * Holds the puzzle's shared data types and three pieces of board logic: hit dispatch over lists of
 * board spots, a grid path search, and the coroutine that runs one powerup use from purchase
 * confirmation to hit. The path search draws its nodes from a fixed pool built by InitPathing, so
 * InitPathing must run before CalcPath, and each CalcPath call returns its nodes to the pool
 * before it returns. ConveyorHelper animates one board spot's transforms toward the next transport
 * cell, and its Finish method then commits the move. The powerup coroutine works with other code
 * through shared fields: it waits for m_SelectedPowerup to be cleared, for bsLastTouched to be
 * set, or for m_RetractPowerupInProgress to turn true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class Puzzle : MonoBehaviour {

    /// <summary>
    /// Resource paths and scene references for the puzzle's UI. m_PowerupConfirm is passed to
    /// Resources.Load in crIPowerUp, so it must be a path relative to a Resources folder; the
    /// GameObject and UICountPop fields are direct references instead.
    /// </summary>
    [System.Serializable]
    public class ui {
        public string         m_AskFriends;
        public GameObject     m_Objective = null;
        public string         m_OutOfMoves_Control;
        public string         m_OutOfMovesPurchaseConfirmation;
        public string         m_QuickFailBombDefusePurchasePrefab = null;
        public string         m_RoundOver;
        public string         m_RetryPregame;
        public string         m_Fail;
        public string         m_QuestOver;
        public string         m_QuestsCompleted;
        public string         m_GameHUD = null;
        public string         m_PauseScreen;
        public string         m_QuitConfirm;
        public string         m_InGameSettingsPrefab = null;
        public string         m_OutOfLives = null;
        public string         m_OutOfLivesUpsell = null;
        public string         m_LastCallLabel;
        public GameObject     m_EndOfLevelBanner = null;
        public string         m_PowerupConfirm = null;
        public string         m_PowerupBasketOffer = null;
        public string         m_StarterPackOffer = null;
        public string         m_ShuffleText = null;
        public string         m_NextQuestNotificationReminderPrefab = null;
        public string         m_YummyGummyPopup = null;
        public string         m_PieceFTUEArrowPrefab = null;
        public string         m_CrossPromotionsPopup;
        public string         m_puzzleHints;
        public UICountPop     m_CountPop = null;
    }

    //////////////////////// CLASSES ////////////////////////

    public struct HitInfo {
        /// <summary>
        /// Parameters describing one hit on a board spot, passed by value to BoardSpotHit for each
        /// spot a hit reaches. Because it is a struct, each coroutine gets its own copy, so
        /// changing fields for one spot does not affect the others.
        /// </summary>
        public BoardSpot                    m_bsMergeFrom;
        public bool                         m_bHitFromMatch;
        public bool                         m_bTargetedHit;
        public int                          m_nChainPos;
        public PuzzlePieceMod.DestList      m_destList;
        public float                        m_fPieceDeathDelay;
        public bool                         m_bForceHit;
        public bool                         m_bIndirectHit;
        public PuzzlePiece                  m_ppIndirectHit;
        public bool                         m_bSpreadFrosting;
        public bool                         m_bInstantTriggerSpecialPieces;
        public bool                         m_bDelayedHit;
        public int                          m_ScoreSetID;
        public bool                         m_FrostEmptySpaces;
        public PuzzlePiece.eMatchingPieceType m_replacePieceType;
        public PuzzlePieceMod.eTypes        m_replaceModType;
        public int                          m_nReplaceModCount;
        public Color                        m_pieceEffectColor;
        public PieceEffect                  m_pieceEffect;

        /// <summary>
        /// Sets every field not passed in to a neutral value: no merge source or indirect piece, no
        /// replacement (piece type none, mod type invalid, count 0), and no piece effect with white
        /// color. frostEmptySpaces defaults to true while the other flags default to false.
        /// </summary>
        public HitInfo(
            int                      nChainPos,
            PuzzlePieceMod.DestList  destList = null,
            float                    fPieceDeathDelay = 0.0f,
            bool                     bForceHit = false,
            bool               bIndirectHit = false,
            bool                     bSpreadFrosting = false,
            bool                     bInstantTriggerSpecialPieces = false,
            int                      scoreSetID = 0,
            bool                     frostEmptySpaces = true)
        {
            m_bsMergeFrom = null;
            m_bHitFromMatch = false;
            m_bTargetedHit = false;
            m_nChainPos = nChainPos;
            m_destList = destList;
            m_fPieceDeathDelay = fPieceDeathDelay;
            m_bForceHit = bForceHit;
            m_bIndirectHit = bIndirectHit;
            m_ppIndirectHit = null;
            m_bSpreadFrosting = bSpreadFrosting;
            m_bInstantTriggerSpecialPieces = bInstantTriggerSpecialPieces;
            m_bDelayedHit = false;
            m_FrostEmptySpaces = frostEmptySpaces;
            m_ScoreSetID = scoreSetID;
            m_pieceEffect = null;
            m_pieceEffectColor = Color.white;
            m_replacePieceType = PuzzlePiece.eMatchingPieceType.none;
            m_replaceModType = PuzzlePieceMod.eTypes.invalid;
            m_nReplaceModCount = 0;

        }

        /// <summary>
        /// Copies another hit but does not carry over m_ppIndirectHit, m_pieceEffect or
        /// m_pieceEffectColor, which go back to null and white. Plain struct assignment would copy
        /// those three as well, so this constructor is the one to use when a derived hit must not
        /// inherit them.
        /// </summary>
        public HitInfo(HitInfo hitInfo) {
            m_bsMergeFrom = hitInfo.m_bsMergeFrom;
            m_bHitFromMatch = hitInfo.m_bHitFromMatch;
            m_bTargetedHit = hitInfo.m_bTargetedHit;
            m_nChainPos = hitInfo.m_nChainPos;
            m_destList = hitInfo.m_destList;
            m_fPieceDeathDelay = hitInfo.m_fPieceDeathDelay;
            m_bForceHit = hitInfo.m_bForceHit;
            m_bIndirectHit = hitInfo.m_bIndirectHit;
            m_ppIndirectHit = null;
            m_bSpreadFrosting = hitInfo.m_bSpreadFrosting;
            m_bInstantTriggerSpecialPieces = hitInfo.m_bInstantTriggerSpecialPieces;
            m_bDelayedHit = hitInfo.m_bDelayedHit;
            m_ScoreSetID = hitInfo.m_ScoreSetID;
            m_FrostEmptySpaces = hitInfo.m_FrostEmptySpaces;

            m_pieceEffect = null;
            m_pieceEffectColor = Color.white;
            m_replacePieceType = hitInfo.m_replacePieceType;
            m_replaceModType = hitInfo.m_replaceModType;
            m_nReplaceModCount = hitInfo.m_nReplaceModCount;
        }
    }

    /// <summary>
    /// Flags for one touch event. The constructor takes them positionally in the order first, valid
    /// piece, valid move, merge move.
    /// </summary>
    public struct STouchInfo {
        public bool m_bFirst;
        public bool m_bValidPiece;
        public bool m_bValidMove;
        public bool m_bMergeMove;

        public STouchInfo(bool bFirst, bool bValidPiece, bool bValidMove, bool bMergeMove) {
            m_bFirst = bFirst;
            m_bValidMove = bValidMove;
            m_bValidPiece = bValidPiece;
            m_bMergeMove = bMergeMove;
        }
    }

    /// <summary>
    /// Animates every transform of one board spot from its cell to the next cell of a transport
    /// chain. Call Move each frame with ratios from 0 to 1, then call Finish once to move the spot
    /// on the board.
    /// </summary>
    class ConveyorHelper {
        List<Transform> m_Trans;
        List<Vector2> m_Locals;
        List<Vector3> m_Scales;

        CRPair crTarget;
        BoardSpot bs;
        BoardSpot bsTarget;

        public ConveyorHelper(Transport.data d) {
            bs = d.boardCell.boardSpot;
            bsTarget = d.next.boardCell.boardSpot;
            crTarget = bsTarget.coordinates;
            m_Trans = bs.GetAllTransforms();

            // Cells more than one step apart are not crossed by a direct slide. The piece slides
            // out toward one cell past its own side (crOut) while shrinking, then reappears short
            // of the cell one step before the target (crIn) and slides in while growing. Adjacent
            // cells use a plain two-point slide.
            if ((crTarget - bs.coordinates).pathDist > 1) {
                CRPair crOut = d.crOut;
                CRPair crIn = d.next.crIn;

                m_Locals = new List<Vector2>();
                m_Locals.Add(bs.localPosition);
                m_Locals.Add(Puzzle.get.CalcPos(bs.coordinates + crOut));
                m_Locals.Add(Puzzle.get.CalcPos(crTarget - crIn));
                m_Locals.Add(bsTarget.localPosition);

                // Each scale pairs with the waypoint at the same index. Lerping from one to minus
                // one passes through zero at a ratio of one half, which is where Move switches
                // from the exit segment to the entry segment.
                m_Scales = new List<Vector3>();
                m_Scales.Add(Vector3.one);
                m_Scales.Add(-Vector3.one);
                m_Scales.Add(-Vector3.one);
                m_Scales.Add(Vector3.one);
            } else {
                m_Locals = new List<Vector2>();
                m_Locals.Add(bs.localPosition);
                m_Locals.Add(bsTarget.localPosition);
            }
        }

        /// <summary>
        /// Only x and y change; each transform keeps its own z.
        /// </summary>
        void SetAll(Vector2 vLocal) {
            foreach (Transform t in m_Trans)
                t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
        }

        void SetAll(Vector2 vLocal, Vector3 vScale) {
            foreach (Transform t in m_Trans) {
                t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
                t.localScale = vScale;
            }
        }

        /// <summary>
        /// Expects fRatio in 0..1. With four waypoints, RoundToInt picks segment 0→1 below one half
        /// and segment 2→3 above it, and the same ratio drives both lerps without rescaling.
        /// Example: 0.25 gives a point a quarter of the way from the cell to the exit point at
        /// scale 0.5; 0.75 gives a point three quarters of the way from the entry point to the
        /// target, also at scale 0.5.
        /// </summary>
        public void Move(float fRatio) {
            if (m_Locals.Count == 2)
                SetAll(Vector2.Lerp(m_Locals[0], m_Locals[1], fRatio));
            else {
                int nIndex = Mathf.RoundToInt(fRatio) << 1;
                SetAll(Vector2.Lerp(m_Locals[nIndex], m_Locals[nIndex + 1], fRatio), Vector3.Lerp(m_Scales[nIndex], m_Scales[nIndex + 1], fRatio));
            }
        }

        /// <summary>
        /// Commits the move by assigning the spot to the target coordinates. It then snaps every
        /// transform to the spot's local position as read after that call and restores unit scale,
        /// clearing any shrink left from Move.
        /// </summary>
        public void Finish() {
            Puzzle.get.SetBoardSpot(bs, crTarget);
            SetAll(bs.localPosition, Vector3.one);
        }
	}

    // Path solution containment
    private class Node {
        /// <summary>
        /// A* bookkeeping for one board spot: costToTarget is the heuristic estimate, costFromStart
        /// is the number of steps found so far, and open marks whether the node is currently in
        /// m_openList. Nodes are pooled, so their fields keep values from earlier searches until
        /// CalcPath overwrites them.
        /// </summary>
        public int costToTarget = 0;
        public int costFromStart = 0;
        public BoardSpot bs;
        public Node parent; // who 'discovered' this node
        public bool open = false;
        public int totalCost { get { return costToTarget + costFromStart; }}
    }

    // Sorter for node list handling
    private class NodeComparer : IComparer<Node> {
        /// <summary>
        /// Orders nodes by descending total cost, so the cheapest node sits at the end of
        /// m_openList, where RemoveAt shifts nothing. It never returns 0, so nodes with equal cost
        /// can be added to the SortedList without a duplicate-key error. For the same reason a
        /// lookup by key never matches, which is why CalcPath finds nodes with IndexOfValue.
        /// </summary>
        public int Compare(Node n0, Node n1) { return (n0.totalCost > n1.totalCost) ? -1 : 1; }
    }

    //////////////////////// METHODS ////////////////////////

    void HitBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo) {
        // Hands the whole list to the crHitBoardSpots coroutine instead of hitting the spots here.
        StartCoroutine(crHitBoardSpots(bsl, hitInfo));
    }

    /// <summary>
    /// Starts a BoardSpotHit coroutine at once for every spot whose piece has special logic.
    /// HitNormalBoardSpots takes exactly the remaining spots, so calling both on one list hits each
    /// spot once.
    /// </summary>
    void HitSpecialBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo) {
        foreach (BoardSpot bs in bsl) {
            if (bs.puzzlePiece && bs.puzzlePiece.specialPieceLogicMod != null)
                StartCoroutine(BoardSpotHit(bs, hitInfo));
        }
    }

    /// <summary>
    /// Covers empty spots as well as pieces without special logic.
    /// </summary>
    void HitNormalBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo) {
        foreach (BoardSpot bs in bsl) {
            if (!bs.puzzlePiece || bs.puzzlePiece.specialPieceLogicMod == null)
                StartCoroutine(BoardSpotHit(bs, hitInfo));
        }
    }

    /// <summary>
    /// Staggered form of HitSpecialBoardSpots. The counter is never reset, so after the first hit
    /// starts, each started hit is followed by a one-frame wait: three special spots are hit on
    /// three consecutive frames.
    /// </summary>
    IEnumerator crHitSpecialBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo) {
        int nMaxPerFrame = 1;
        int nHitThisFrame = 0;
        foreach (BoardSpot bs in bsl) {
            if (bs.puzzlePiece && bs.puzzlePiece.specialPieceLogicMod != null) {
                StartCoroutine(BoardSpotHit(bs, hitInfo));
                ++nHitThisFrame;
                if (nHitThisFrame >= nMaxPerFrame)
                    yield return null;
            }
        }
    }

    /// <summary>
    /// Uses the same staggering as crHitSpecialBoardSpots, over the complementary set of spots.
    /// </summary>
    IEnumerator crHitNormalBoardSpots(List<BoardSpot> bsl, HitInfo hitInfo) {
        int nMaxPerFrame = 1;
        int nHitThisFrame = 0;
        foreach (BoardSpot bs in bsl) {
            if (!bs.puzzlePiece || bs.puzzlePiece.specialPieceLogicMod == null) {
                StartCoroutine(BoardSpotHit(bs, hitInfo));
                ++nHitThisFrame;
                if (nHitThisFrame >= nMaxPerFrame)
                    yield return null;
            }
        }
    }

    /// <summary>
    /// Must run before the first CalcPath. MAX_PATHING_NODES fixes how many spots one search can
    /// visit; the pool is allocated once here and reused by every search.
    /// </summary>
    void InitPathing() {
        m_nodePool = new Stack<Node>(MAX_PATHING_NODES);
        for (int i = 0; i < MAX_PATHING_NODES; ++i) m_nodePool.Push(new Node());
        m_usedNodes = new Stack<Node>(MAX_PATHING_NODES);
        m_openList = new SortedList<Node, Node>(MAX_PATHING_NODES, new NodeComparer());
        m_boardSpotToNode = new Dictionary<BoardSpot, Node>(MAX_PATHING_NODES);
    }

    /// <summary>
    /// Searches from crStart toward crTarget in unit steps along CRPair.m_Sides. It fills path from
    /// the end spot back to the start, so path[0] is where the route ends and the last element is
    /// the start spot. If the target is unreachable or the pool runs out, the route ends at the
    /// expanded spot with the smallest costToTarget, and that remaining estimate is returned.
    /// Reaching the target returns the target's own estimate, which is 0 with the default
    /// heuristic. Example: a three-step route fills four spots.
    /// </summary>
    public int CalcPath(CRPair crStart, CRPair crTarget, List<BoardSpot> path, CanPath canPathFunc = null, CostToTarget costToTargetFunc = null) {

        // Null delegates fall back to on-board, unclipped traversal and a Manhattan distance
        // estimate.
        canPathFunc = (canPathFunc != null) ? canPathFunc : DefaultCanPath;
        costToTargetFunc = (costToTargetFunc != null) ? costToTargetFunc : DefaultCostToTarget;

        path.Clear();

        // empty path is the default
        Node goalNode = null;

        // initialization
        BoardSpot bsStart = GetBoardSpot(crStart);
        BoardSpot bsTarget = GetBoardSpot(crTarget);
        int nCostToTarget = costToTargetFunc(bsStart, bsTarget);
        Node startNode = CreateNode();
        startNode.costToTarget = nCostToTarget;
        startNode.costFromStart = 0;
        startNode.bs = bsStart;
        startNode.parent = null;
        // The start node is never marked open. Registering it in m_boardSpotToNode stops neighbors
        // from creating a second node for it, and its costFromStart of 0 can never be improved.
        m_openList.Add(startNode, startNode);
        m_boardSpotToNode.Add(startNode.bs, startNode);

        // Forage our way to the target
        while(m_openList.Count > 0 && m_nodePool.Count > 0) {
            int index = m_openList.Count-1; // last element (has lower total cost)
            Node currentNode = m_openList.Values[index];
            BoardSpot currentBS = currentNode.bs;
            m_openList.RemoveAt(index);
            currentNode.open = false;
            // goalNode tracks the expanded node closest to the target by estimate, which gives the
            // fallback route when the target is never reached.
            if(goalNode == null || currentNode.costToTarget < goalNode.costToTarget) goalNode = currentNode;
            if (currentBS.coordinates == crTarget) {
                // we found a path to the target, let's win!
                break;
            }

            // try visit neighbors
            for(int i=0; i<CRPair.m_Sides.Count; ++i) {
                CRPair crNeighbor = currentBS.coordinates + CRPair.m_Sides[i];
                BoardSpot bsNeighbor = GetBoardSpot(crNeighbor);
                if(bsNeighbor == null) continue;
                if(!canPathFunc(currentBS, bsNeighbor)) continue; // no traversal through the bsNeighbor
                // Every step costs one, whatever the spots contain.
                int costFromStart = currentNode.costFromStart+1;
                Node neighborNode = null;
                if(m_boardSpotToNode.TryGetValue(bsNeighbor, out neighborNode)) {
                    if(costFromStart >= neighborNode.costFromStart) continue; // no improvement
                    neighborNode.costFromStart = costFromStart;
                    // The node's sort position depends on costFromStart, which has just changed,
                    // so the node is removed and re-added. IndexOfValue compares by reference
                    // rather than through the comparer, so it still finds the node.
                    if(neighborNode.open) { // remove from our list of nodes that need updating
                        int removeIndex = m_openList.IndexOfValue(neighborNode);
                        if(removeIndex >= 0 && removeIndex < m_openList.Count) m_openList.RemoveAt(removeIndex);
                    }

                } else {
                    int costToTarget = costToTargetFunc(bsNeighbor, bsTarget);
                    neighborNode = CreateNode();
                    // An empty pool ends the neighbor scan, and the outer loop condition then ends
                    // the search too.
                    if(neighborNode == null) break;
                    neighborNode.costToTarget = costToTarget;
                    neighborNode.bs = bsNeighbor;
                    neighborNode.costFromStart = costFromStart;
                    m_boardSpotToNode.Add(neighborNode.bs, neighborNode);
                }
                // A new node and an improved existing node both get this parent and go into the
                // open list, so a closed node whose cost improved is reopened.
                neighborNode.parent = currentNode;
                neighborNode.open = true;
                m_openList.Add(neighborNode, neighborNode);
            }
        }
        // Walks parents from goalNode back to the start node, whose parent is null.
        for(Node n = goalNode; n != null; n = n.parent) {
            path.Add(n.bs);
        }

        // Returns every node to the pool and empties the open list and the map, so the next call
        // starts clean.
        ReleaseNodes();

        return goalNode.costToTarget;
    }

    /// <summary>
    /// Only the destination spot matters: it must be on the board and not clipped by scrolling.
    /// bsFrom is ignored.
    /// </summary>
    public bool DefaultCanPath(BoardSpot bsFrom, BoardSpot bsTo) {
        return (!bsTo.offBoard && !bsTo.isScrollClipped);
    }

    public int DefaultCostToTarget(BoardSpot bsFrom, BoardSpot bsTarget) {
        return CalcCostToTarget(bsFrom.coordinates, bsTarget.coordinates);
    }

    /// <summary>
    /// Returns null when the pool is empty. Each node handed out is recorded in m_usedNodes so
    /// ReleaseNodes can return it.
    /// </summary>
    Node CreateNode() {
        if(m_nodePool.Count == 0) return null;
        Node n = m_nodePool.Pop();
        m_usedNodes.Push(n);
        return n;
    }

    void ReleaseNodes() {
        m_boardSpotToNode.Clear();
        m_openList.Clear();
        while(m_usedNodes.Count > 0) {
            m_nodePool.Push(m_usedNodes.Pop());
        }
    }

    /// <summary>
    /// Manhattan distance between cells. Example: from col 1, row 2 to col 4, row 0 is 3 + 2 = 5.
    /// </summary>
    private int CalcCostToTarget(CRPair crStart, CRPair crTarget) {
        int deltaCol = crTarget.col - crStart.col;
        int deltaRow = crTarget.row - crStart.row;
        return Mathf.Abs(deltaCol) + Mathf.Abs(deltaRow);
    }

    /// <summary>
    /// Comparison for sorting board spots. Spots with pieces come first, in ascending
    /// m_fTimeSinceWasMoving; spots without a piece come last and tie with each other. Example:
    /// times 0.2 and 1.5 give -1, so the 0.2 spot sorts first.
    /// </summary>
    private static int CompareByTimeSinceMoving(BoardSpot bs0, BoardSpot bs1) {
        PuzzlePiece pp0 = bs0.puzzlePiece;
        PuzzlePiece pp1 = bs1.puzzlePiece;
        if (pp0 != null && pp1 != null) {
            float fTime0 = pp0.m_fTimeSinceWasMoving;
            float fTime1 = pp1.m_fTimeSinceWasMoving;
            if (fTime0 == fTime1) return 0;
            return (fTime0 < fTime1) ? -1 : 1;
        } else if (pp0 == null && pp1 == null)
            return 0;
        return (pp0 != null) ? -1 : 1;
    }

    /// <summary>
    /// Runs one powerup use as a coroutine: an optional purchase or unlock popup, then target
    /// selection, validation, presentation and the hit itself. Cleanup at the end restores the
    /// timer, input and buttons. It returns at once, without side effects, if another powerup is
    /// running or selected, the round is suspended, pieces are selected, input is held, or the
    /// active FTUE step does not allow this powerup.
    /// </summary>
    IEnumerator crIPowerUp(PowerupInventoryEvent.Inventory inv, bool cancelable) {

        if (m_PowerupInProgress || m_SelectedPowerup != null || roundSuspended || !selectedList.empty ||
            m_HoldInput.isHeld || (activeFTUE && !ActiveFTUEStepCanPowerupSelect(inv.getID))) {
            yield break;
        }

        // From here on, every path that is not stopped from outside reaches the cleanup at the
        // end, which clears these flags and resumes the timer.
        m_PowerupInProgress = true;
        m_FullPowerupSequenceInProgress = true;
        m_RetractPowerupInProgress = false;
        ZEventSystem.Raise(new PowerupButtonEnableEvent(false));
        // The hold's Guid is kept so the same hold can be removed for target selection and put
        // back after a valid touch.
        System.Guid   guForPowerupConfirm = HoldInput();
        timerEvent.Pause();

        // select the powerup and confirm
        if (inv.canBuy || !inv.unlocked) {
            // The back button entry is pushed before the popup opens and popped after it closes,
            // which keeps m_sBackButtonFunction balanced.
            m_sBackButtonFunction.Add("cancelbuypowerup");
            GameObject go = UIPrefabber.Build(Resources.Load(m_UI.m_PowerupConfirm) as GameObject, null);
            go.GetComponent<UIPowerup>().setup(inv);
            // Nothing in this coroutine clears m_SelectedPowerup, so the wait ends only when other
            // code sets it to null; the popup is dismissed after that.
            m_SelectedPowerup = inv;
            while (m_SelectedPowerup != null)
                yield return null;

            // With an animator, the popup plays its dismissal and is destroyed 0.4 seconds later;
            // without one it is destroyed at once.
            UIPopupAnimator uiPopupAnimator = go.GetComponent<UIPopupAnimator>();
            if (uiPopupAnimator != null) {
                uiPopupAnimator.Dismiss(bRealClick: false);
                ZDestroy.Destroy(go, 0.4f);
            } else
                ZDestroy.Destroy(go);
            m_sBackButtonFunction.PopLast();
        }

        // use the powerup, BEWARE: this may be a flow for which 'not availability' was not checked
        if (inv.canUse) {
            bool bDoCancelableButton = false;
            // The back button cancel is offered outside FTUE and during the hint FTUE step.
            // bDoCancelableButton records the push so the matching pop happens in cleanup.
            bool bFTUEHint = activeFTUE && activeFTUEStep.m_Step == PuzzleFTUESteps.eSteps.hintFTUE;
            if (bFTUEHint || !activeFTUE) {
                m_sBackButtonFunction.Add("powerup cancel");
                bDoCancelableButton = true;
            }

            bool bFriendPieceTarget = false;
            switch (inv.getID) {
            case "#Powerup_Friend_Title":
                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerStart, true));
                bFriendPieceTarget = true;
                break;
            case "#Powerup_Double_Spatula":
                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupDoubleSpatulaStart, true));
                break;
            }
            

            // The hammer target gets one second for its start presentation before the selection
            // presentation is created.
            if (bFriendPieceTarget) {
                yield return new WaitForSeconds(1.0f);
            }

            // bFTUEHint already implies activeFTUE, so this condition holds exactly when no FTUE
            // is active. The same test later ends the dim.
            if (!activeFTUE && !bFTUEHint) {
                List<FTUEFocusable.FTUEDimType> dimTypes = new List<FTUEFocusable.FTUEDimType>();
                dimTypes.Add(FTUEFocusable.FTUEDimType.PowerupAnimProp);
                dimTypes.Add(FTUEFocusable.FTUEDimType.Board);
                ZEventSystem.Raise(new FTUEDimEvent(dimTypes, false));
            }
            m_pSelectPresentation = new PowerupPresentation(inv, false, Environment.get.m_CenterAnchor, bFriendPieceTarget, null, null);
            // The cancel button is hidden for non-cancelable calls and for FTUE steps other than
            // the hint step.
            if (!cancelable)
                m_pSelectPresentation.CancelButtonEnable(false, false);
            else if (activeFTUE && !bFTUEHint)
                m_pSelectPresentation.CancelButtonEnable(false, false);

            // Input is released only now, so that the player's touch can set bsLastTouched.
            m_HoldInput.RemoveHold(guForPowerupConfirm);
            hintManager.ClearAndDisableHints();
            bsLastTouched = null;
            bool bRetracted = false;
            // The outer loop repeats until a touched spot passes validation. The inner loop waits
            // for a touch or for m_RetractPowerupInProgress, which this coroutine clears at the
            // start and only other code sets.
            while (bsLastTouched == null) {
                while (bsLastTouched == null) {
                    if (m_RetractPowerupInProgress)
                    {
                        m_pSelectPresentation.CancelButtonEnable(false, true);
                        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupCancelSelect, true));
                        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupAbort, true));
                        if (!activeFTUE && !bFTUEHint)
                        {
                            ZEventSystem.Raise(new FTUEDimEnd());
                        }
                        if (bFriendPieceTarget)
                        {
                            // Matches the one-second wait used when the hammer started.
                            yield return new WaitForSeconds(1.0f);
                        }
                        m_pSelectPresentation.Kill();
                        bRetracted = true;
                        break;
                    }
                    yield return null;
                }
                if (bRetracted)
                    break;
                //falling through to get here means we only need to figure out if the last touched board spot is invalid
                selectedList.Clear();
                bool bAreaLocked;
                // During FTUE, a touch is limited to m_PowerupHittableBoardSpots, plus the
                // required piece when one is set. Outside FTUE, the next check drops the
                // restriction.
                if (m_pFTUEUsePowerupRequiredPiece != null) {
                    bAreaLocked = (bsLastTouched.puzzlePiece != m_pFTUEUsePowerupRequiredPiece &&
                                    !m_PowerupHittableBoardSpots.Contains(bsLastTouched));

                } else {
                    bAreaLocked = !m_PowerupHittableBoardSpots.Contains(bsLastTouched);
                }
                if (!activeFTUE) { bAreaLocked = false; } // Ignore area locked when not during FTUE

                //special hittable requirements
                bool bValidTarget = false;
                // Only the two powerup ids in the switch can yield a valid target. The spot must
                // be inside puzzleView.crbActive.cre and hold a non-dropper piece, a blocker, a
                // casing, jelly, cake or an ice block. For any other id every touch is rejected,
                // so the wait ends only through retraction.
                if (!bsLastTouched.offBoard && !bAreaLocked) {
                    PuzzlePiece pp = bsLastTouched.puzzlePiece;
                    switch (inv.getID) {
                    case "#Powerup_Double_Spatula":
                    case "#Powerup_Friend_Title":
                        if (puzzleView.crbActive.cre.Contains(bsLastTouched.coordinates) &&
                            ((pp != null && !pp.IsDropper) ||
                             bsLastTouched.hasBlocker || bsLastTouched.encased || bsLastTouched.hasJelly ||
                             bsLastTouched.isOnCake || bsLastTouched.isInIceBlock)) {
                            bValidTarget = true;
                        }
                        break;
                    //additional cases for unique powerup hittability restrictions can be front loaded here
                    default:
                        break;
                    }
                }
                // Clearing bsLastTouched sends the outer loop back to waiting for another touch.
                if (!bValidTarget)
                    bsLastTouched = null;
            }

            if (!bRetracted) {
                m_pSelectPresentation.CancelButtonEnable(false, true);
                // The same Guid puts the input hold back for the duration of the hit.
                HoldInput(guForPowerupConfirm);
                ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupCancelSelect, true));
                // Targets to the right of the board's local origin get a horizontally mirrored
                // presentation, done by negating the x scale.
                if (bsLastTouched.localPosition.x > 0.0f) {
                    Vector3 v = m_pSelectPresentation.uiGameObject.transform.localScale;
                    m_pSelectPresentation.uiGameObject.transform.localScale = new Vector3(v.x * -1.0f, v.y, v.z);
                }
                // Target points are converted from board-local space to world space with this
                // transform.
                m_pSelectPresentation.animCon.SetTarget("PuzzlePiece", gameObject.layer, transform.TransformPoint(bsLastTouched.localPosition));

                if (bFriendPieceTarget && ObjectiveCharacter.get != null) {
                    ObjectiveCharacter.get.SetPieceTarget(transform.TransformPoint(bsLastTouched.localPosition));
                }
                m_pSelectPresentation.Play();

                switch (inv.getID) {
                case "#Powerup_Friend_Title":
                    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerSmash, true));
                    break;
                case "#Powerup_Double_Spatula":
                    ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupDoubleSpatulaActivate, true));
                    break;
                }
                // This event is raised for every powerup, not only the hammer.
                ZEventSystem.Raise(new FriendRequestAnimEvent(Actor.eParams.HammerHit));
                // The sticky effect and UsePowerup wait until the presentation reports its hit.
                // Each powerup id applies its own mod from the level resources.
                yield return StartCoroutine(m_pSelectPresentation.crWaitForPowerupHit());

                switch (inv.getID) {
                case "#Powerup_Double_Spatula": {
                    yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_DoubleSpatulaMod));
                    break;
                }
                case "#Powerup_Friend_Title": {
                    yield return StartCoroutine(crIGPSticky(puzzleLevelData.puzzleLevelGameRes.m_FriendHammerMod));
                    break;
                }
                }
                UsePowerup(inv);
                m_nFailedInputCount = 0;

                // Cleanup starts only after the presentation reports finished.
                while (!m_pSelectPresentation.finished)
                    yield return null;
            }

            if (!activeFTUE && !bFTUEHint) {
                ZEventSystem.Raise(new FTUEDimEnd());
            }
            hintManager.EnableHints();
            // Every board spot is undarkened, whichever spots were darkened during selection.
            foreach (BoardSpot bs in board) {
                bs.Darken(false);
            }
            if (bDoCancelableButton)
                m_sBackButtonFunction.PopLast();
        }

        // Resumes the timer paused at the start. Every path after the guard reaches this point,
        // including retraction and the case where the powerup can be neither bought nor used.
        timerEvent.PauseResume(1);

        // Removing the hold here covers the path where it was put back after a valid touch.
        m_HoldInput.RemoveHold(guForPowerupConfirm);
        m_PowerupInProgress = false;
        m_FullPowerupSequenceInProgress = false;
        m_pSelectPresentation = null;
        ZEventSystem.Raise(new PowerupButtonEnableEvent(true));
    }
}
