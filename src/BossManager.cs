/*
 * Runs a boss mechanic on the puzzle board: after a set number of completed moves it picks pieces
 * through AI targeting and animates an item thrown from the restaurant's rival anchor onto each
 * one, then calls AddCase(1) on that piece's board spot. Awake loads the "Boss" objective resource
 * so Start can fetch it. Start subscribes to puzzle events, picks the level's override config or
 * the game default, and hands itself to the BossRestaurant. A count of in-flight throws is shared
 * by the throw coroutines and IsMoveDone, so the move stays unfinished while any throw is still
 * animating.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BossManager : MonoBehaviour {
    private BossRestaurant m_bossRestaurant;
    private ZEventBank m_Eventbank;

    private PuzzleLevelGameRes.BossSettings m_bossSettings;
    private PuzzleLevelGameRes.BossConfig m_bossConfig;
    private PuzzleLevel.BossData m_bossLevelData;
    private ObjectiveBossRes m_pBossRes;

    /// <summary>
    /// Incremented when a throw starts and decremented only after its animation and AddCase finish,
    /// so IsMoveDone returns false until every throw has landed.
    /// </summary>
    private int m_nNumItemsBeingThrown;
    /// <summary>
    /// Moves completed since the last volley; it goes back to 0 each time a volley starts.
    /// </summary>
    private int m_nThrowStage;

    private int m_nOffscreen;

    /// <summary>
    /// Awake runs before any Start, so this load lets Start's GetLoadedObjectiveRes find the
    /// resource; LoadObjectiveRes returns early if the ID is already loaded.
    /// </summary>
    private void Awake() {
        //ensure Boss loaded
        ObjectiveResManager.instance.LoadObjectiveRes("Boss");
    }

    private void Start() {
        //get all the resources
        m_pBossRes = ObjectiveResManager.instance.GetLoadedObjectiveRes("Boss") as ObjectiveBossRes;

        m_Eventbank = new ZEventBank(
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent)
            , ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyed)
            , ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent)
         );

        m_bossSettings = Puzzle.get.puzzleLevelGameRes.m_BossSettings;
        var puzzleLevelData = Puzzle.get.puzzleLevelData;
        m_bossLevelData = puzzleLevelData.puzzleLevel.m_BossData;
        // The level's own config is used only when m_OverrideConfig is set; otherwise the
        // game-wide boss settings config applies.
        m_bossConfig = m_bossLevelData.m_OverrideConfig ? m_bossLevelData.m_Config : m_bossSettings.m_Config;

        m_bossRestaurant = Restaurant.get.GetComponent<BossRestaurant>();
        m_bossRestaurant.Setup(this);
    }

    private void OnDisable() {
        m_Eventbank.RemoveAll();
    }

    private void Update() {
    }

    public bool IsMoveDone() {
        if (m_nNumItemsBeingThrown > 0) {
            return false;
        }
        return true;
    }

    public bool IsFailed() {
        return false;
    }

    void OnPuzzlePresentationEvent(PuzzlePresentationEvent e) {
    }

    public void OnPuzzlePieceDestroyed(PuzzlePieceDestroyed e) {
        if (DoesPrefabMatch(e.pp.prefab)) {
        }
    }

    bool DoesPrefabMatch(GameObject prefab) {
        return false;
    }

    public void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e) {
        m_nThrowStage++;

        // Example: with m_BossThrowStages = 3, the third completed move brings the count to 3,
        // starts a volley and resets to 0, so a volley follows every third move; a value of 0 or
        // less fires on every move.
        if (m_nThrowStage >= m_bossLevelData.m_BossThrowStages) {
            StartCoroutine(crThowItemsOntoBoard());
            m_nThrowStage = 0;
        }
    }

    /// <summary>
    /// Scoring callback for AITargeting: adds configured bonuses for an unblocked spot, an
    /// unencased spot and a non-special piece, then a random int in [0, m_RandomScore). Example:
    /// bonuses 10, 5 and 3 with random 4 give an open normal piece 18 plus 0 to 3.
    /// </summary>
    int ScorePieceForTargeting(PuzzlePiece pp, bool canCreateFrosting) {
        int nScore = 0;
        var boardSpot = pp.boardSpot;
        if (!boardSpot.blocked) {
            nScore += m_bossSettings.m_Targeting.m_NotBlockerScore;
        }
        if (!boardSpot.encased) {
            nScore += m_bossSettings.m_Targeting.m_NotEncasedScore;
        }
        if (!pp.IsSpecialPiece) {
            nScore += m_bossSettings.m_Targeting.m_NotSpecialPieceScore;
        }

        nScore += Random.Range(0, m_bossSettings.m_Targeting.m_RandomScore);
        return nScore;
    }

    private IEnumerator crThowItemsOntoBoard() {
        // build a list of pieces to target
        AITargeting targeting = Puzzle.get.aiTargeting;
        // Requests m_BossThrowCount pieces with no matching-type filter, ranked by
        // ScorePieceForTargeting; the chosen pieces are then read back from
        // targeting.piecesToTarget.
        targeting.BuildPiecesToTarget(m_bossLevelData.m_BossThrowCount, PuzzlePiece.eMatchingPieceType.none, false, ScorePieceForTargeting);

        foreach (var pp in targeting.piecesToTarget) {
            StartCoroutine(crThrowItemOntoBoard(pp.boardSpot));
            // Waiting one frame between launches staggers the throws a frame apart.
            yield return null;
        }
        while (m_nNumItemsBeingThrown > 0) {
            yield return null;
        }
    }

    private IEnumerator crThrowItemOntoBoard(BoardSpot bs) {
        // Counted before the first yield, so IsMoveDone reports false from the very frame the
        // throw begins.
        m_nNumItemsBeingThrown++;

        var hud = UIGameHUD.get;

        var goSplashPrefab = m_pBossRes.m_bossThrowPrefab;
        GameObject splash = Prefabber.Build(goSplashPrefab);

        // hide the unthrown splash
        splash.transform.localScale = Vector3.zero;

        ParticleColor fxParticleColor = splash.GetComponent<ParticleColor>();

        if (fxParticleColor != null) {
            fxParticleColor.SetColor(m_pBossRes.m_bossThrowColor);
        }

        // Animates the splash from the rival throw anchor to the spot's transform; the loop below
        // polls ea.done until the animation system marks it finished.
        AnimateToTargetEvent ea = new AnimateToTargetEvent(
              splash
		      , m_bossRestaurant.m_RivalThrowAnchor
              , bs.transform, transform
              , AnimateToTargetEvent.eAnimType.BubbleToPuzzlePiece
        );

        ea.onPuzzle = true;
        ZEventSystem.Raise(ea);
        while (!ea.done) {
            yield return null;
        }

        // The case is added only once the throw animation has landed.
        bs.AddCase(1);

        m_nNumItemsBeingThrown--;
    }
}
