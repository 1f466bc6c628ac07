using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's state machine and the things every state shares: the player's progress, the
/// selected level, the head and body pools, the level prefabs. Each state is a prefab (from
/// m_StatePrefabs) built under this object when the state begins and destroyed when it ends.
/// States change on GameRequestStateEvent; a state with no prefab falls back to the request's
/// fallback. The game starts in m_StartState once the boot chain is done.
/// </summary>
public class Game : MonoBehaviour
{
	public enum eStates
	{
		none,
		login,
		map,
		puzzle,
		levelend_score_share,
		photobooth,
		localFriends,
		localFriendsFTUE,
		FacebookFriends,
		chefshop,
		friends_stats_screen,
		gameEvent,
		cutscene
	}

	/// <summary>
	/// Graphics quality; objects needing more than the device gets are switched off
	/// (SetObjectQuality). auto picks by device.
	/// </summary>
	public enum eQuality
	{
		auto = -1,
		low,
		normal
	}

	[Serializable]
	public class StatePrefab
	{
		public eStates m_State;
		public string m_Prefab;
	}

	[Serializable]
	public class BodyAsset
	{
		public string m_AssetName;
		public int m_UnlockLevel;
	}

	public static Game Get { get; private set; }
	public static eQuality qualityLevel { get; private set; } = eQuality.normal;

	public eStates m_StartState = eStates.login;
	public List<StatePrefab> m_StatePrefabs;
	public CommonLevelSetRes m_LevelSetPrefabs;
	public PuzzleLevelGameRes m_PuzzleLevelGameRes;
	public GameObject m_PFBaseHead;
	public Transform tBodiesAndHeads;
	public List<BodyAsset> m_BodyAssets;

	public ProgressTracking progressTracking { get; private set; }
	public HeadPool headPool { get; private set; }
	public BodyPool bodyPool { get; private set; }
	public PowerupInventoryEvent powerupInventory { get; private set; }
	public CutsceneAnimInfo m_pCurrentCutsceneAnimInfo { get; private set; }

	public eStates gameState { get; private set; }
	public eStates prevState { get; private set; }
	public string currentLocation { get { return gameState.ToString(); } }

	/// <summary>
	/// The level chosen on the map.
	/// </summary>
	public LevelInfo selected { get; set; }
	public int selectedLevelIndex { get { return selected != null ? selected.levelIndex : 0; } }
	public bool selectedLevelIsCurrent { get { return selected != null && selected.isCurrentLevel; } }

	/// <summary>
	/// Set for a puzzle played outside the main levels (events, puzzle sharing); cleared when the
	/// map comes back.
	/// </summary>
	public PuzzleContext puzzleContext { get; set; }

	public CommonLevelSetRes levelSetPrefabs { get { return m_LevelSetPrefabs; } }
	public PuzzleLevelGameRes puzzleLevelGameRes { get { return m_PuzzleLevelGameRes; } }
	public PuzzleLevelGame puzzleLevelGame { get { return PuzzleLevelGame.instance; } }

	private GameObject m_StateObject;
	private bool m_bChanging;
	private ZEventBank m_EventBank;
	private CharacterType m_eCutsceneType;

	void Awake()
	{
		Get = this;
		gameState = eStates.none;
		prevState = eStates.none;
		if (GameObjectPools.get == null)
			GameObjectPools.get = GetComponent<GameObjectPools>();
		if (GameObjectPools.get != null)
			GameObjectPools.get.Setup(tBodiesAndHeads != null ? tBodiesAndHeads : transform);
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<GameRequestStateEvent>(OnGameRequestStateEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Waits for the saved data and the player, starts Facebook, then builds what the states share
	/// and enters the first state.
	/// </summary>
	IEnumerator Start()
	{
		while (!GameConfig.isLoaded || zCurrentUser.instance == null)
			yield return null;
		// Facebook comes up once the services' login monitoring runs, so a later login can connect.
		if (zdkinit.instance != null)
		{
			while (!zdkinit.instance.DRAVALINInitDone)
				yield return null;
			zdkinit.instance.InitFBSdk();
		}
		if (PuzzleLevelGame.instance == null)
			Resources.Load("PuzzleLevelGame");
		progressTracking = new ProgressTracking();
		headPool = new HeadPool();
		bodyPool = new BodyPool();
		if (progressTracking.maxLevel != null)
			bodyPool.Build(progressTracking.maxLevel.levelInfo.levelIndex);
		powerupInventory = new PowerupInventoryEvent();
		// Tracking reads the progress, lives and powerups built above.
		Analytics.Init();
		Experiments.SetAttributes(new Dictionary<string, string>());
		yield return StartCoroutine(crChangeState(m_StartState, eStates.none));
	}

	//// Quality ////

	/// <summary>
	/// auto gives low on low-memory or low-resolution devices, else normal; bSave keeps the choice
	/// so a later auto follows it.
	/// </summary>
	public static void SetQuality(eQuality eQuality, bool bSave)
	{
		if (bSave)
			LocalSaveData.setInt("GameQuality", (int)eQuality);
		if (eQuality == eQuality.auto)
		{
			eQuality eSaved = (eQuality)LocalSaveData.getInt("GameQuality", (int)eQuality.auto);
			if (eSaved != eQuality.auto)
				eQuality = eSaved;
			else
				eQuality = (zApplication.isLowMemoryDevice || zApplication.isLowResDevice) ? eQuality.low : eQuality.normal;
		}
		qualityLevel = eQuality;
	}

	//// States ////

	void OnGameRequestStateEvent(GameRequestStateEvent e)
	{
		// The puzzle asked for again starts anew (a retry).
		if (m_bChanging || (e.requestState == gameState && gameState != eStates.puzzle))
			return;
		StartCoroutine(crChangeState(e.requestState, e.fallback));
	}

	public void RequestPuzzleState(PuzzleContext oContext)
	{
		puzzleContext = oContext;
		// A main level goes through the cutscene of the character met before it, which then starts
		// the puzzle.
		m_eCutsceneType = oContext == null ? GetDueCutscene(selected) : CharacterType.None;
		if (m_eCutsceneType != CharacterType.None)
			ZEventSystem.Raise(new GameRequestStateEvent(eStates.cutscene, eStates.puzzle));
		else
			ZEventSystem.Raise(new GameRequestStateEvent(eStates.puzzle, eStates.map));
	}

	/// <summary>
	/// The character that unlocks by this main level and has not been met yet, else None. The chef
	/// counts as met once the player has a face of their own (a guest head or a photo), which the
	/// chef's booth gives.
	/// </summary>
	public static CharacterType GetDueCutscene(LevelInfo oLevel)
	{
		if (oLevel == null || oLevel.isQuest || CharacterRes.Get == null)
			return CharacterType.None;
		zUser oUser = zCurrentUser.instance;
		foreach (CharacterType eType in CharacterRes.Get.CharacterTypes)
		{
			CharacterRes.Character oCharacter = CharacterRes.Get.GetCharacter(eType);
			if (oCharacter == null || !oCharacter.m_UnlockByLevel || oCharacter.m_UnlockLevel != oLevel.levelIndex)
				continue;
			bool bMet = eType == CharacterType.Chef
				? !string.IsNullOrEmpty(oUser.getString("GuestHeadName", string.Empty, UserDataStore.LocalAndServer)) || zFriendFlixUser.isHeadTextureReadyForUse(oUser)
				: oUser.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(eType), false, UserDataStore.LocalAndServer);
			if (!bMet)
				return eType;
		}
		return CharacterType.None;
	}

	/// <summary>
	/// Where a finished puzzle goes: back to its live event's map, else the map.
	/// </summary>
	public eStates CalcPostPuzzleState()
	{
		if (puzzleContext != null && puzzleContext.activeEvent != null)
			return eStates.gameEvent;
		return eStates.map;
	}

	string GetStatePrefab(eStates eState)
	{
		if (m_StatePrefabs != null)
		{
			foreach (StatePrefab oEntry in m_StatePrefabs)
			{
				if (oEntry.m_State == eState)
					return oEntry.m_Prefab;
			}
		}
		return null;
	}

	/// <summary>
	/// Ends the current state, waits for loading work that listeners register on the
	/// GameLoadingScreenEvent, and builds the next state's prefab.
	/// </summary>
	IEnumerator crChangeState(eStates eNext, eStates eFallback)
	{
		m_bChanging = true;
		GameObject oPrefab = LoadState(eNext);
		if (oPrefab == null && eFallback != eNext && eFallback != eStates.none)
		{
			Debug.LogWarning("Game: no prefab for state " + eNext + ", going to " + eFallback);
			eNext = eFallback;
			oPrefab = LoadState(eNext);
		}
		if (oPrefab == null && eNext != eStates.none)
		{
			Debug.LogError("Game: no prefab for state " + eNext);
			m_bChanging = false;
			yield break;
		}

		eStates eEnding = gameState;
		ZEventSystem.Raise(new GameStateBeginTransition(eEnding, eNext));
		ZEventSystem.Raise(new GameStateEndingEvent(eEnding, eNext));
		if (m_StateObject != null)
		{
			Destroy(m_StateObject);
			m_StateObject = null;
		}

		GameLoadingScreenEvent oLoading = new GameLoadingScreenEvent();
		ZEventSystem.Raise(oLoading);
		yield return null;
		while (oLoading.processing)
			yield return null;

		prevState = eEnding;
		gameState = eNext;
		if (eNext == eStates.map)
			puzzleContext = null;
		if (oPrefab != null)
		{
			m_StateObject = Instantiate(oPrefab, transform);
			m_StateObject.name = oPrefab.name;
		}
		m_bChanging = false;
		ZEventSystem.Raise(new GameStateEvent(eNext));
	}

	GameObject LoadState(eStates eState)
	{
		string sPrefab = GetStatePrefab(eState);
		if (string.IsNullOrEmpty(sPrefab))
			return null;
		// The cutscene state plays the due character's own cutscene where one ships under its name.
		GameObject oPrefab = eState == eStates.cutscene ? Prefabber.LoadGameObject(sPrefab + "_" + m_eCutsceneType) : null;
		return oPrefab != null ? oPrefab : Prefabber.LoadGameObject(sPrefab);
	}

	//// Cutscenes ////

	/// <summary>
	/// Starts a fresh set of actor infos for the named cutscene; no name clears it.
	/// </summary>
	public void ResetCurrentCutsceneAnimInfo(string sPrefabName = null)
	{
		if (string.IsNullOrEmpty(sPrefabName))
		{
			m_pCurrentCutsceneAnimInfo = null;
			return;
		}
		m_pCurrentCutsceneAnimInfo = new CutsceneAnimInfo();
		m_pCurrentCutsceneAnimInfo.m_sPrefabName = sPrefabName;
	}

	//// Levels ////

	/// <summary>
	/// The running puzzle's goal type, else the chosen level's.
	/// </summary>
	public PuzzleLevel.CollectibleRequirement.CTypes GetActiveCollectibleType()
	{
		if (Puzzle.get != null && Puzzle.get.puzzleLevelData != null)
			return Puzzle.get.puzzleLevelData.collectibleType;
		if (puzzleContext != null && puzzleContext.activeCustomLevelInfo != null)
			return puzzleContext.activeCustomLevelInfo.type;
		return selected != null ? selected.collectibleType : PuzzleLevel.CollectibleRequirement.CTypes.None;
	}

	/// <summary>
	/// Stars earned in the chapter holding the level.
	/// </summary>
	public int GetChapterStarCount(int nLevelIndex)
	{
		if (puzzleLevelGame == null || progressTracking == null)
			return 0;
		int nSet = puzzleLevelGame.getLevelSetIndex(nLevelIndex);
		return progressTracking.GetTotalStars(puzzleLevelGame.GetFirstLevelOfSet(nSet), puzzleLevelGame.GetLastLevelOfSet(nSet));
	}

	public int GetChapterFirstLevelIndex(int nChapter)
	{
		return puzzleLevelGame != null ? puzzleLevelGame.GetFirstLevelOfSet(nChapter) : 0;
	}

	public int GetTotalStarCount()
	{
		return progressTracking != null ? progressTracking.GetTotalStars(0, int.MaxValue - 1) : 0;
	}
}
