using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main game's map (Game state map). Each chapter is a section prefab (a MapWall, Resources
/// "&lt;chapter's resources&gt;/&lt;m_SectionPrefabName&gt;") stacked m_SectionHeight apart under
/// m_Chapters; the sections near the camera are loaded, the rest let go. The section's MapWall
/// spawns the chapter's nodes (levels, then the quest gate) from m_UI.m_MapButton. Tapping a node
/// selects its level and opens the pre-game popup, whose "play" starts the puzzle.
/// </summary>
public class Map : MonoBehaviour
{
	public class SectionData
	{
		public int nChapter;
		public int nFirstNode;
		public MapWall mapWall;
		public Vector3 vBottom;		// in m_Chapters' space
		public Vector3 vTop;
	}

	[Serializable]
	public class ui
	{
		public GameObject m_MapButton;
		public string m_PreGame;
		public string m_QuestPreGame;
		public string m_OutOfLives;
		public string m_InviteFriends;
		public string m_AppRequests;
		public string m_PuzzleSharingHome;
	}

	public static Map Get { get; private set; }

	/// <summary>
	/// The node the chef last walked to (MapNode reads it too).
	/// </summary>
	const string LAST_STOP_KEY = "LastMovedToMapStop";

	/// <summary>
	/// Path tangent at a node, scaled by the node's scale (MapPath).
	/// </summary>
	public static Vector3 m_vTan = new Vector3(0f, 4f, 0f);
	public static int m_NumMapNodeFacebookiconsBuilt;
	public static bool bShowOutOfLivesOnLaunch;
	public static bool localFriendsCameFromFTUE;

	public ui m_UI;
	public Transform m_Chapters;
	public string m_SectionPrefabName = "MapSection";
	public float m_SectionHeight = 100f;
	public float m_ViewMargin = 0.5f;
	public CameraHandler m_CameraHandler;
	public GameObject m_PlayerChef;
	public float m_fChefPos;
	public Vector3 m_vChefOffset;
	public bool m_ChefPositionValid;
	public float m_fChefWalkTime = 1f;

	public LinkedList<SectionData> m_SectionsLoaded = new LinkedList<SectionData>();
	public List<MapParallaxObject> m_RegisteredMapParallaxObjects = new List<MapParallaxObject>();

	private MapNodePool m_NodePool;
	private ZEventBank m_EventBank;
	private GameObject m_Popup;

	void Awake()
	{
		Get = this;
		m_NodePool = new MapNodePool(transform);
		if (m_Chapters == null)
			m_Chapters = transform;
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<PuzzleSharingLaunchPuzzleEvent>(OnPuzzleSharingLaunchPuzzleEvent));
		ZEventSystem.Raise(new EnterMapEvent());
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnDestroy()
	{
		if (Get == this)
			Get = null;
	}

	/// <summary>
	/// Puts the chef on the furthest level and the camera on the chef. When a level opened since
	/// the map was last shown, the chef walks on to it from the stop it last reached and the node
	/// unlocks. Then a map reward that is ready is offered, and a puzzle queued after the last
	/// round (the next quest) opens its pre-game.
	/// </summary>
	IEnumerator Start()
	{
		ProgressTracking.Level oMax = Game.Get.progressTracking.maxLevel;
		int nLevel = oMax != null ? oMax.levelInfo.levelIndex : 0;
		if (Game.Get.selected == null)
			Game.Get.selected = new LevelInfo(nLevel, false);
		int nNode = NodeOfLevel(nLevel);
		int nLastStop = Mathf.Clamp(LocalSaveData.getInt(LAST_STOP_KEY, nNode), 0, nNode);
		m_fChefPos = nLastStop;
		CalcViewSections(true);
		CalcViewSections(false);
		if (m_CameraHandler != null)
			m_CameraHandler.RestartPosition(nNode);
		PlaceChef();
		if (nLastStop < nNode)
			yield return StartCoroutine(crMoveChef(nNode, nLevel));
		LocalSaveData.setInt(LAST_STOP_KEY, nNode);

		if (bShowOutOfLivesOnLaunch)
		{
			bShowOutOfLivesOnLaunch = false;
			ShowPopup(m_UI.m_OutOfLives);
			yield break;
		}
		GiftParameters oReward = MapRewards.instance != null ? MapRewards.instance.CreateTreasurePopupEventForFirstReady() : null;
		if (oReward != null)
		{
			UIGlobal.instance.EnqueueGift(oReward);
			yield return StartCoroutine(UIGlobal.instance.ShowQueuedGifts());
		}
		QueuedPuzzle oQueued = PuzzleToPuzzleFlowManager.instance != null ? PuzzleToPuzzleFlowManager.instance.PopQueuedPuzzle() : null;
		if (oQueued != null)
		{
			// A queued quest names the level after the gate's.
			SelectLevel(oQueued.bViralGate ? oQueued.nLevelIndex - 1 : oQueued.nLevelIndex, oQueued.bViralGate);
		}
	}

	IEnumerator crMoveChef(int nNode, int nLevel)
	{
		// The sections spawn their visible nodes on the next frame.
		yield return null;
		SetNodeState(nNode, MapNode.eState.locked);
		float fFrom = m_fChefPos;
		for (float t = 0f; t < 1f; t += Time.deltaTime / m_fChefWalkTime)
		{
			m_fChefPos = Mathf.Lerp(fFrom, nNode, t);
			PlaceChef();
			yield return null;
		}
		m_fChefPos = nNode;
		PlaceChef();
		SetNodeState(nNode, MapNode.eState.fx);
		SetNodeState(nNode, MapNode.eState.unlocked);
		ZEventSystem.Raise(new MapChefArrivesAtNewLevelEvent(nLevel));
	}

	void PlaceChef()
	{
		if (m_PlayerChef != null)
			m_PlayerChef.transform.position = CalcWorldPos(m_fChefPos, m_vChefOffset, out m_ChefPositionValid);
	}

	void SetNodeState(int nNode, MapNode.eState eState)
	{
		foreach (SectionData oData in m_SectionsLoaded)
		{
			if (oData.nChapter == ChapterOfNode(nNode))
				oData.mapWall.SetNodeState(nNode - oData.nFirstNode, eState);
		}
	}

	//// Nodes and sections ////

	static PuzzleLevelGame levels { get { return PuzzleLevelGame.instance; } }

	static int NodeCount(int nChapter)
	{
		PuzzleLevelSet oSet = levels.puzzleLevelSets[nChapter];
		return oSet.m_PuzzleCount + (oSet.m_QuestCount > 0 ? 1 : 0);
	}

	static int FirstNode(int nChapter)
	{
		int nNode = 0;
		for (int i = 0; i < nChapter; i++)
			nNode += NodeCount(i);
		return nNode;
	}

	static int NodeOfLevel(int nLevel)
	{
		int nChapter = levels.getLevelSetIndex(nLevel);
		return FirstNode(nChapter) + nLevel - levels.GetFirstLevelOfSet(nChapter);
	}

	static int ChapterOfNode(int nNode)
	{
		for (int i = 0; i < levels.puzzleLevelSets.Count; i++)
		{
			nNode -= NodeCount(i);
			if (nNode < 0)
				return i;
		}
		return levels.puzzleLevelSets.Count - 1;
	}

	/// <summary>
	/// The camera CameraHandler moves over the map.
	/// </summary>
	static Camera viewCamera
	{
		get { return Camera.main; }
	}

	/// <summary>
	/// Loads the sections the camera sees (with m_ViewMargin of a screen around it) and lets go of
	/// the others; bUp tells which way the camera went, so the sections ahead come first.
	/// </summary>
	public void CalcViewSections(bool bUp)
	{
		if (levels == null)
			return;
		int nChapters = levels.puzzleLevelSets.Count;
		float fCamera = viewCamera != null ? m_Chapters.InverseTransformPoint(viewCamera.transform.position).y : 0f;
		float fHalfView = viewCamera != null && viewCamera.orthographic ? viewCamera.orthographicSize * (1f + 2f * m_ViewMargin) : m_SectionHeight;
		int nFirst = Mathf.Clamp(Mathf.FloorToInt((fCamera - fHalfView) / m_SectionHeight), 0, nChapters - 1);
		int nLast = Mathf.Clamp(Mathf.FloorToInt((fCamera + fHalfView) / m_SectionHeight), 0, nChapters - 1);
		bool bChanged = false;

		LinkedListNode<SectionData> oNode = m_SectionsLoaded.First;
		while (oNode != null)
		{
			LinkedListNode<SectionData> oNext = oNode.Next;
			if (oNode.Value.nChapter < nFirst || oNode.Value.nChapter > nLast)
			{
				if (oNode.Value.mapWall != null)
					Destroy(oNode.Value.mapWall.gameObject);
				m_SectionsLoaded.Remove(oNode);
				bChanged = true;
			}
			oNode = oNext;
		}
		for (int i = bUp ? nLast : nFirst; bUp ? i >= nFirst : i <= nLast; i += bUp ? -1 : 1)
			bChanged |= LoadSection(i);
		if (bChanged && m_CameraHandler != null)
			m_CameraHandler.UpdateYLimits(m_SectionsLoaded);
	}

	bool LoadSection(int nChapter)
	{
		foreach (SectionData oLoaded in m_SectionsLoaded)
		{
			if (oLoaded.nChapter == nChapter)
				return false;
		}
		GameObject oPrefab = Prefabber.LoadGameObject(levels.puzzleLevelSets[nChapter].m_LevelSetResources + "/" + m_SectionPrefabName);
		if (oPrefab == null)
			return false;
		GameObject oSection = Instantiate(oPrefab, m_Chapters);
		oSection.transform.localPosition = new Vector3(0f, nChapter * m_SectionHeight, 0f);
		SectionData oData = new SectionData();
		oData.nChapter = nChapter;
		oData.nFirstNode = FirstNode(nChapter);
		oData.mapWall = oSection.GetComponent<MapWall>();
		oData.vBottom = new Vector3(0f, nChapter * m_SectionHeight, 0f);
		oData.vTop = new Vector3(0f, (nChapter + 1) * m_SectionHeight, 0f);
		if (oData.mapWall == null)
		{
			Destroy(oSection);
			return false;
		}
		oData.mapWall.m_IsLastSection = nChapter == levels.puzzleLevelSets.Count - 1;
		oData.mapWall.SetNodes(oData.nFirstNode);

		LinkedListNode<SectionData> oAfter = m_SectionsLoaded.First;
		while (oAfter != null && oAfter.Value.nChapter < nChapter)
			oAfter = oAfter.Next;
		if (oAfter != null)
			m_SectionsLoaded.AddBefore(oAfter, oData);
		else
			m_SectionsLoaded.AddLast(oData);
		return true;
	}

	/// <summary>
	/// The node's place on its loaded section; null when that section isn't loaded.
	/// </summary>
	Transform NodeTransform(int nNode)
	{
		foreach (SectionData oData in m_SectionsLoaded)
		{
			int nIndex = nNode - oData.nFirstNode;
			if (oData.nChapter == ChapterOfNode(nNode) && oData.mapWall.orderedTrans != null && nIndex >= 0 && nIndex < oData.mapWall.orderedTransCount)
				return oData.mapWall.orderedTrans[nIndex];
		}
		return null;
	}

	public float GetYWorldPosRelativeToNode(int nNode)
	{
		Transform t = NodeTransform(nNode);
		if (t != null)
			return t.position.y;
		int nChapter = ChapterOfNode(nNode);
		float fInSection = (nNode - FirstNode(nChapter) + 0.5f) / Mathf.Max(1, NodeCount(nChapter));
		return m_Chapters.TransformPoint(new Vector3(0f, (nChapter + fInSection) * m_SectionHeight, 0f)).y;
	}

	/// <summary>
	/// A point fPos node-steps along the path (between node floor(fPos) and the next), plus the
	/// offset; bValid is false when those nodes aren't loaded.
	/// </summary>
	public Vector3 CalcWorldPos(float fPos, Vector3 vOffset, out bool bValid)
	{
		int nNode = Mathf.FloorToInt(fPos);
		Transform t1 = NodeTransform(nNode);
		Transform t2 = NodeTransform(nNode + 1) ?? t1;
		bValid = t1 != null;
		if (t1 == null)
			return m_Chapters.TransformPoint(new Vector3(0f, GetYWorldPosRelativeToNode(nNode), 0f)) + vOffset;
		return Vector3.Lerp(t1.position, t2.position, fPos - nNode) + vOffset;
	}

	public bool IsTransformOnScreen(Transform t)
	{
		Camera oCamera = viewCamera;
		if (oCamera == null)
			return true;
		Vector3 v = oCamera.WorldToViewportPoint(t.position);
		return v.y >= -m_ViewMargin && v.y <= 1f + m_ViewMargin;
	}

	public MapNode GetMapNodeFromPool(GameObject oPrefab, Transform t)
	{
		return m_NodePool.GetNode(oPrefab, t);
	}

	//// Messages ////

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ == null)
			return;
		if (m_Popup != null && UIGlobal.instance.IsActive(m_Popup))
		{
			// While the map's popup is up only its play, close and hand-over commands count.
			switch (e.buttonZ.m_ClickCommand)
			{
				case "cancel":
				case "backbutton":
				case "cancel lives":
					// A screen opened over the popup (e.g. the coin store) closes only itself.
					if (UIGlobal.instance.topPopup() == m_Popup && e.buttonZ.transform.IsChildOf(m_Popup.transform))
					{
						UIGlobal.instance.popPopup();
						m_Popup = null;
					}
					return;
				case "play":
					break;
				case "ask friends for life":
				case "photoLife":
					// The out-of-lives popup hands over to the friends picker or the photo booth.
					if (UIGlobal.instance.topPopup() == m_Popup)
					{
						UIGlobal.instance.popPopup();
						m_Popup = null;
					}
					break;
				default:
					return;
			}
		}
		switch (e.buttonZ.m_ClickCommand)
		{
			case "map point":
			case "map viral gate":
			{
				MapNode oNode = e.buttonZ.GetComponentInParent<MapNode>();
				if (oNode != null)
					SelectLevel(oNode.levelIndex, e.buttonZ.m_ClickCommand == "map viral gate");
				break;
			}
			case "play":
				if (Game.Get.selected == null || Puzzle.get != null)
					break;
				zAudioController.Play("SelectPlay");
				UIGlobal.instance.destroyModalsAndPopups();
				m_Popup = null;
				Game.Get.RequestPuzzleState(null);
				break;
			// The social buttons: friends' stats, inviting or asking friends, and the inboxes; a
			// player who isn't connected to Facebook is sent to the login screen first.
			case "friendsstats":
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.friends_stats_screen, Game.eStates.map));
				break;
			case "chefshop":
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.chefshop, Game.eStates.map));
				break;
			case "showlocalfriendslist":
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.photobooth, Game.eStates.map));
				break;
			case "invitefriends":
			case "ask friends for life":
				if (!zCurrentUser.instance.isLoggedIn())
				{
					zCurrentUser.StartLoginGameStateFromClick(e.buttonZ.m_ButtonLocation);
					break;
				}
				ShowPopup(m_UI.m_InviteFriends);
				UIInviteFriends oInvite = m_Popup != null ? m_Popup.GetComponentInChildren<UIInviteFriends>() : null;
				if (oInvite != null)
					oInvite.Setup(e.buttonZ.m_ClickCommand == "invitefriends" ? UIInviteFriends.MessageType.Invite : UIInviteFriends.MessageType.RequestLife);
				break;
			case "showapprequests":
				if (!zCurrentUser.instance.isLoggedIn())
				{
					zCurrentUser.StartLoginGameStateFromClick(e.buttonZ.m_ButtonLocation);
					break;
				}
				ShowPopup(m_UI.m_AppRequests);
				UIReceiveAppRequests oInbox = m_Popup != null ? m_Popup.GetComponentInChildren<UIReceiveAppRequests>() : null;
				if (oInbox != null)
					oInbox.Setup(UIReceiveAppRequests.State.SendOrCollectGifts);
				break;
			case "showpuzzlesharing":
				ShowPopup(m_UI.m_PuzzleSharingHome);
				UIPuzzleSharingHome oHome = m_Popup != null ? m_Popup.GetComponent<UIPuzzleSharingHome>() : null;
				if (oHome != null)
					oHome.Setup();
				break;
		}
	}

	/// <summary>
	/// A friend's shared puzzle chosen in the inbox: the puzzle sharing manager sets it up and
	/// starts it.
	/// </summary>
	void OnPuzzleSharingLaunchPuzzleEvent(PuzzleSharingLaunchPuzzleEvent e)
	{
		if (PuzzleSharingManager.get == null || e.appRequest == null || Puzzle.get != null)
			return;
		UIGlobal.instance.destroyModalsAndPopups();
		m_Popup = null;
		PuzzleSharingManager.get.SetupLaunch(e.appRequest);
		if (PuzzleSharingManager.get.CanLaunch())
			PuzzleSharingManager.get.Play();
	}

	/// <summary>
	/// Chooses the level (or the quest at its gate) and opens its pre-game; with no lives left the
	/// out-of-lives popup opens instead.
	/// </summary>
	void SelectLevel(int nLevelIndex, bool bQuest)
	{
		if (Game.Get.progressTracking.life.outOfLives)
		{
			ShowPopup(m_UI.m_OutOfLives);
			return;
		}
		Game.Get.selected = new LevelInfo(nLevelIndex, bQuest);
		zAudioController.Play("SelectLevel");
		ShowPopup(bQuest ? m_UI.m_QuestPreGame : m_UI.m_PreGame);
	}

	void ShowPopup(string sPrefab)
	{
		GameObject oPrefab = string.IsNullOrEmpty(sPrefab) ? null : Prefabber.LoadGameObject(sPrefab);
		if (oPrefab == null)
			return;
		m_Popup = UIGlobal.instance.showModalDialog(oPrefab);
		UIGlobal.instance.pushPopup(m_Popup, false);
	}
}
