using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The puzzle's heads-up display: moves (or time) left, score, the in-game powerup buttons
/// (m_PowerupMap, by powerup id) and the anchors other presentations fly to.
/// </summary>
public class UIGameHUD : MonoBehaviour
{
	public static UIGameHUD get { get; private set; }

	public Transform m_AnchorPuzzleTop;
	public Transform m_AnchorOutOfMovesDisplay;
	public UILabel m_Moves;
	public UILabel m_Score;
	/// <summary>
	/// What is left of the level's goal: the score to reach, or the goal pieces still to collect.
	/// </summary>
	public UILabel m_Goal;
	/// <summary>
	/// Where the in-game powerup buttons are built.
	/// </summary>
	public Transform m_PowerupParent;

	public Dictionary<string, GameObject> m_PowerupMap = new Dictionary<string, GameObject>();

	/// <summary>
	/// The goal icons that collected pieces fly to.
	/// </summary>
	public List<Transform> objectiveTargets { get; private set; }

	private ZEventBank m_EventBank;

	void Awake()
	{
		get = this;
		objectiveTargets = new List<Transform>();
	}

	void OnDestroy()
	{
		if (get == this)
			get = null;
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMovesEvent>(OnPuzzleMovesEvent),
			ZEventBank.Listener<PuzzleTimerEvent>(OnPuzzleTimerEvent),
			ZEventBank.Listener<PuzzleProgressEvent>(OnPuzzleProgressEvent),
			ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent)
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Start()
	{
		BuildPowerups();
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null)
			return;
		if (puzzle.movesEvent != null)
			OnPuzzleMovesEvent(puzzle.movesEvent);
		if (puzzle.timerEvent != null)
			OnPuzzleTimerEvent(puzzle.timerEvent);
		if (puzzle.progressEvent != null)
			OnPuzzleProgressEvent(puzzle.progressEvent);
	}

	public void AddObjectiveTarget(Transform t)
	{
		if (t != null && !objectiveTargets.Contains(t))
			objectiveTargets.Add(t);
	}

	/// <summary>
	/// One button for each in-game (not pregame) powerup that has a button prefab.
	/// </summary>
	private void BuildPowerups()
	{
		if (Game.Get == null || Game.Get.powerupInventory == null)
			return;
		Transform tParent = m_PowerupParent != null ? m_PowerupParent : transform;
		foreach (PowerupInventoryEvent.Inventory inv in Game.Get.powerupInventory.invList)
		{
			Powerup powerup = inv.getPowerup;
			if (powerup.m_PreGame || powerup.m_ButtonPrefab == null || m_PowerupMap.ContainsKey(inv.getID))
				continue;
			GameObject go = Prefabber.Build(powerup.m_ButtonPrefab, tParent, true, false);
			UIPowerup button = go.GetComponent<UIPowerup>();
			if (button != null)
				button.setup(inv);
			m_PowerupMap[inv.getID] = go;
		}
		UIGrid grid = tParent.GetComponent<UIGrid>();
		if (grid != null)
			grid.repositionNow = true;
	}

	void OnPuzzleMovesEvent(PuzzleMovesEvent e)
	{
		if (!e.isTimedPuzzle)
			UIGlobal.setLabelTextSafe(m_Moves, Mathf.Max(0, e.movesLeft).ToString());
	}

	void OnPuzzleTimerEvent(PuzzleTimerEvent e)
	{
		if (e.isTimedPuzzle)
			UIGlobal.setLabelTextSafe(m_Moves, UITimer.Format(Mathf.Max(0, e.timeLimit - e.timePlayed)));
	}

	void OnPuzzleProgressEvent(PuzzleProgressEvent e)
	{
		UIGlobal.setLabelTextSafe(m_Score, e.score.ToString("N0"));
		UpdateGoal();
	}

	void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		UpdateGoal();
	}

	void UpdateGoal()
	{
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null || puzzle.puzzleLevelData == null)
			return;
		PuzzleLevelData pld = puzzle.puzzleLevelData;
		int nLeft = 0;
		if (pld.isCollectibleRound)
		{
			foreach (Collectible c in pld.collectibleManager.collectibles)
				nLeft += c.left;
		}
		else
			nLeft = pld.scoreGoal;
		UIGlobal.setLabelTextSafe(m_Goal, nLeft.ToString("N0"));
	}
}
