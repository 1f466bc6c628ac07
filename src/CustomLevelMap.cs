/*
 * Drives the custom level map screen. Setup takes the progression, the rewards and the shared
 * progress lists, then places one node per path point, restores each reward's open or closed look
 * and moves the chef toward the next level. Nodes read lock and star state back through the
 * GetProgress and GetFriendProgress callbacks. While the component is enabled, button clicks
 * arrive as UIMessageEvent; a map point click either shows the out-of-lives popup or stores the
 * chosen level and requests the puzzle state. TryOpenRewards opens at most one pending reward per
 * call, and both it and click handling stop while a popup is on top.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CustomLevelMap : MonoBehaviour
{
	PuzzleContext m_PuzzleContext;

	// Section: Levels
	[Header("Levels")]
	public MapPath m_MapPath;

	CustomLevelProgression m_Progression;
	List<LevelProgress> m_LevelProgress;
	
	// Section: Levels - Chef
	[Header("Chef")]
	public GameObject m_ChefObject;
	public Vector3 m_ChefOffset;
	public float m_ChefWalkSpeed = 0.5f;
	/// <summary>
	/// Uses the same units as node indexes: BuildChef sets it to the current node number and
	/// crMoveChefToNode raises it by up to 1.
	/// </summary>
	public float m_CurrChefPos = 0;
	public int m_CurrChefNode = 0;
	public int m_NextChefNode = 0;

	// Section: Rewards
	[Header("Rewards")]
	public float m_DelayRewardOpening;
	public GameObject m_MapRewardNodes;
	List<CustomLevelMapReward> m_MapRewardList;
	CustomRewards m_Rewards;
	List<RewardProgress> m_RewardProgress;

	// Section: Unlock Nodes
	[Header("Unlock Nodes")]
	public float m_PreUnlockFXDelay = 0.5f;
	public float m_PreUnlockPresDelay = 0f;
	public float m_PreUnlockDelay;

	// Section: UI
	[Header("UI")]
	public GameObject m_MapButton;
	string m_uiOutOfLivesPopupPath;
	GameObject m_uiTreasurePopupPrefab;
	/// <summary>
	/// Recorded in Start; TryOpenRewards waits m_DelayRewardOpening seconds past it before opening
	/// anything.
	/// </summary>
	float m_fStartTime;

	ZEventBank m_EventBank;
	MapNodePool m_MapNodePool;

	void Awake()
	{
		m_MapNodePool = new MapNodePool(transform);
	}

	void Start()
	{
		m_fStartTime = Time.time;
	}
	
	void OnEnable()
	{
		ZEventSystem.Raise(new EnterMapEvent());

		m_EventBank = new ZEventBank(ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Must run before the map is used, because every other method indexes the lists stored here.
	/// Nodes, rewards and chef are then built in that order. The progress lists are kept by
	/// reference, so collected flags land in the caller's list.
	/// </summary>
	public void Setup(PuzzleContext context, CustomLevelProgression progression, CustomRewards rewards
		, List<LevelProgress> levelProgress, List<RewardProgress> rewardProgress, string outOfLivesPopupPath, GameObject treasurePopupPrefab)
	{
		m_PuzzleContext = context;
		m_Progression = progression;
		m_Rewards = rewards;
		m_LevelProgress = levelProgress;
		m_RewardProgress = rewardProgress;

		m_uiOutOfLivesPopupPath = outOfLivesPopupPath;
		m_uiTreasurePopupPrefab = treasurePopupPrefab;

		BuildNodes();
		BuildRewards();
		BuildChef();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		ProcessMessage(e.buttonZ.m_ClickCommand, e.buttonZ.m_IntData, e.buttonZ.m_ButtonLocation);
	}

	/// <summary>
	/// Popups block map input. For "map point", nData is the zero-based levelList index; the method
	/// then re-enters with "play", which passes the popup check again and hands the stored context
	/// to Game.
	/// </summary>
	void ProcessMessage(string m, int nData = 0, string sButtonLocation = "")
	{
		// If we are currently showing a popup, the ignore map messages
		if (ShowingPopup())
			return;

        switch(m)
        {
            case "map point":
                ProgressTracking pt = Game.Get.progressTracking;
                if(pt.life.outOfLives) // out of lives?
                {
                    if(m_uiOutOfLivesPopupPath != null)
                    {
                        ShowPopup(m_uiOutOfLivesPopupPath);
                    }
                }
                else
                {
                    // Command triggers a load
                    int nLevelIndex = nData;
                    CustomLevelInfo levelInfo = m_Progression.levelList[nLevelIndex];
                    m_PuzzleContext.activeCustomLevelInfo = levelInfo;

                    ProcessMessage("play");
                }
                break;

            case "play":
				Analytics.LogEventUP(m_PuzzleContext.modeName, m_PuzzleContext.modeInstanceName, "", "LaunchPuzzle");

                zAudioController.Play("SelectPlay");
                UIGlobal.instance.destroyModalsAndPopups();

				Game.Get.RequestPuzzleState(m_PuzzleContext);
                break;
        }

	}

	/// <summary>
	/// Pairs the i-th ordered path transform with levelList[i] and the i-th progress entry, so both
	/// lists need at least as many entries as there are path points. Only unlocked levels with no
	/// stars get the animated unlock.
	/// </summary>
	public void BuildNodes()
	{
		List<LevelProgress> levelProgress = m_LevelProgress;

		m_MapPath.CalcOrderedPoints(m_MapPath.orderedTrans, false);
		
		int i = 0;
		foreach (Transform t in m_MapPath.orderedTrans)
		{
			MapNode mapNode = m_MapNodePool.GetNode(m_MapButton, t);
			mapNode.transform.rotation = Quaternion.identity;	// setup map node UI, so rotation is identity
			MapNode mapNodeCS = mapNode.GetComponent<MapNode>();
			CustomLevelInfo levelInfo = m_Progression.levelList[i];
			LevelProgress progress = levelProgress[i];
            
			bool locked = !m_Progression.CalcIsUnlocked(i, levelProgress);
			bool earned = levelProgress[i].stars > 0;

			mapNodeCS.SetCustomCallbacks(new MapNode.ProgressCallback(GetProgress), new MapNode.FriendProgressCallback(GetFriendProgress));
			mapNodeCS.Set(i, false, true);

			if(!earned && !locked)
			{
				StartCoroutine(crSetNodeState(mapNodeCS, i));
			}
		
			i++;
		}
	}

	/// <summary>
	/// Node callback: locked comes from CalcIsUnlocked, stars from the progress entry and type from
	/// the level info. It always returns true.
	/// </summary>
	public bool GetProgress(int nLevelIndex, out PuzzleLevel.CollectibleRequirement.CTypes type, out bool bLocked, out int nStars)
	{
		List<LevelProgress> levelProgress = m_LevelProgress;
		CustomLevelInfo levelInfo = m_Progression.levelList[nLevelIndex];
		LevelProgress progress = levelProgress[nLevelIndex];
            
		bLocked = !m_Progression.CalcIsUnlocked(nLevelIndex, levelProgress);
		nStars = progress.stars;
		type = levelInfo.type;
		return true;
	}

	public bool GetFriendProgress(int nLevelIndex, out zUser friend, out bool bMultiple)
	{
		friend = null;
		bMultiple = false;

		GameEvent availableEvent = GameEventManager.get.availableEvent;
		CustomFriendLevelProgress friendProgress = availableEvent.GetLevelProgress(nLevelIndex);
		if(friendProgress == null)
		{
			return false;
		}
		friend = friendProgress.user;
		bMultiple = friendProgress.multipleUsersOnThisLevel;

		return true;
	}

	/// <summary>
	/// Shows locked, then the effect state after m_PreUnlockFXDelay, then raises LevelUnlock after
	/// m_PreUnlockPresDelay, then shows unlocked after m_PreUnlockDelay. With the initializer
	/// values 0.5, 0 and 0, this takes about 0.5 seconds.
	/// </summary>
	IEnumerator crSetNodeState(MapNode mapNode, int nLevel)
	{
		mapNode.SetState(MapNode.eState.locked);
		yield return new WaitForSeconds(m_PreUnlockFXDelay);
		mapNode.SetState(MapNode.eState.fx);
		yield return new WaitForSeconds(m_PreUnlockPresDelay);

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.LevelUnlock, true));

		yield return new WaitForSeconds(m_PreUnlockDelay);
		mapNode.SetState(MapNode.eState.unlocked);
	}

	/// <summary>
	/// Does nothing without rewards. Each child CustomLevelMapReward, inactive ones included, may
	/// spawn its treasure prefab under this map, is appended in child order, and shows open if
	/// collected, closed otherwise.
	/// </summary>
	void BuildRewards()
	{
		if(m_Rewards == null)
		{
			return;
		}

		m_MapRewardList = new List<CustomLevelMapReward>();
		List<LevelProgress> levelProgress = m_LevelProgress;
		List<RewardProgress> rewardProgress = m_RewardProgress;

		CustomLevelMapReward[] mapRewardComponents = m_MapRewardNodes.GetComponentsInChildren<CustomLevelMapReward>(true);
		foreach(CustomLevelMapReward mapRewardComponent in mapRewardComponents)
		{
			string sReward = mapRewardComponent.rewardID;
			if(!string.IsNullOrEmpty(mapRewardComponent.treasurePrefab))
			{
				GameObject prefab = Prefabber.LoadGameObject(mapRewardComponent.treasurePrefab);
				if(prefab != null)
				{
					Prefabber.Build(prefab, transform, true, false);
				}
			}

			m_MapRewardList.Add(mapRewardComponent);

			int nReward = m_Rewards.GetRewardIndex(sReward);

			bool locked = !m_Rewards.CalcIsRewardUnlocked(nReward, levelProgress);
			bool open = rewardProgress[nReward].collected;
			if(open)
			{
				mapRewardComponent.SetOpen(true);
			}
			else
			{
				mapRewardComponent.SetClosed(true);
			}
        }        
	}

	public delegate void SaveProgress();

	/// <summary>
	/// Exits early while a popup shows, before m_DelayRewardOpening seconds have passed since
	/// Start, or without reward progress. Otherwise only the first unlocked, uncollected reward
	/// gets the popup and is collected, so repeated calls take pending rewards one at a time.
	/// </summary>
	public void TryOpenRewards(SaveProgress saveProgress = null)
	{
		if(ShowingPopup())
		{
			return;
		}

		float fTime = Time.time;
		if(fTime < m_fStartTime + m_DelayRewardOpening)
		{
			return;
		}

		List<LevelProgress> levelProgress = m_LevelProgress;
		List<RewardProgress> rewardProgress = m_RewardProgress;
		if(rewardProgress == null)
		{
			return;
		}

		int rewardIndex = 0;
		foreach(CustomReward reward in m_Rewards.rewardList)
		{
			bool locked = !m_Rewards.CalcIsRewardUnlocked(rewardIndex, levelProgress);
			bool open = rewardProgress[rewardIndex].collected;
			if(!locked && !open)
			{
				GameObject popup = ShowPopup(m_uiTreasurePopupPrefab);
				UICustomRewardsCollect rewardsPopup = popup.GetComponentInChildren<UICustomRewardsCollect>(true);
				if(rewardsPopup != null)
				{
					rewardsPopup.Setup(reward);
				}

				CollectReward(rewardIndex, saveProgress);
				break;
			}

			rewardIndex++;
		}
	}

	/// <summary>
	/// Grants the reward, calls saveProgress if one is given, then shows the open look.
	/// m_MapRewardList is indexed by reward index, so the child order under m_MapRewardNodes must
	/// match rewardList order.
	/// </summary>
	public void CollectReward(int nRewardIndex, SaveProgress saveProgress)
	{
		GameEventProgress eventProgress = GameEventManager.get.activeEvent.m_Progress;
		List<RewardProgress> progress = m_RewardProgress;
		m_Rewards.CollectReward(nRewardIndex, progress);
		if(saveProgress != null)
		{
			saveProgress();
		}

		m_MapRewardList[nRewardIndex].SetOpen(true);
	}
	
	/// <summary>
	/// CalcCurrLevel searches from the last level for the nearest completed level and the level it
	/// leads to. Both stay 0 when nothing is completed, so the chef stands on node 0 and does not
	/// walk.
	/// </summary>
	void BuildChef()
	{
		if(m_ChefObject == null)
		{
			return;
		}

		int nNodeDepth = 0;
		List<LevelProgress> progress = m_LevelProgress;

		m_CurrChefNode = 0;
		m_NextChefNode = 0;
		m_Progression.CalcCurrLevel(m_Progression.levelList.Count-1, progress, ref m_CurrChefNode, ref m_NextChefNode, ref nNodeDepth);
		
		m_CurrChefPos = m_CurrChefNode;
		m_ChefObject.transform.position = m_MapPath.CalcWorldPos(m_CurrChefPos, m_ChefOffset);
		
		StartCoroutine(crMoveChefToNode());
	}

	/// <summary>
	/// Raises the position from its start by exactly 1 at m_ChefWalkSpeed per second, so 0.5 takes
	/// two seconds, and clamps the last frame to start plus 1. The next node's world position only
	/// decides facing: x scale goes negative while the target is to the right.
	/// </summary>
	IEnumerator crMoveChefToNode()
	{
		if(m_CurrChefNode == m_NextChefNode)
		{
			yield break;
		}

		float fPathSpeed = m_ChefWalkSpeed;
		float fStart = m_CurrChefPos;
		Vector3 vEnd = m_MapPath.CalcWorldPos(m_NextChefNode, Vector3.zero);
		Chef chef = m_ChefObject.GetComponentInChildren<Chef>();
		if(chef != null)
		{
			chef.ParamSet(Chef.eParams.MapWalk, true);
		}

		float fs = 0;
		while(true)
		{
			m_CurrChefPos = fs + fStart;
			
			Vector3 vScale = m_ChefObject.transform.localScale;
			if(vEnd.x - m_ChefObject.transform.position.x > 0)
			{
				vScale.x = -Mathf.Abs(vScale.x);		
			}
			else
			{
				vScale.x = Mathf.Abs(vScale.x);
			}
			m_ChefObject.transform.localScale = vScale;
			
			m_ChefObject.transform.position = m_MapPath.CalcWorldPos(m_CurrChefPos, m_ChefOffset);

			if(fs >= 1.0f)
			{
                break;
            }
			
			yield return null;
			fs = Mathf.Min(1.0f, fs + fPathSpeed*Time.deltaTime);
        }
		if(chef != null)
		{
			chef.ParamSet(Chef.eParams.MapWalk, false);
		}

		yield break;
	}

	public GameObject ShowPopup(string sPopup)
	{
		GameObject prefab = Prefabber.LoadGameObject(sPopup);
		if(prefab == null)
		{
			return null;
		}

		return ShowPopup(prefab);
	}

	/// <summary>
	/// Shows the prefab as a modal, pushes it onto the popup stack that ShowingPopup checks, and
	/// disables the back button for 0.3 seconds.
	/// </summary>
	public GameObject ShowPopup(GameObject prefab)
	{
		if(prefab == null)
		{
			return null;
		}

		GameObject popup = UIGlobal.instance.showModalDialog(prefab);
		if(popup != null)
		{
			UIGlobal.instance.pushPopup(popup, false);
			UIGlobal.instance.disableBackbutton(0.3f);
		}

		return popup;
	}

	public void HidePopup()
	{
		GameObject popup = UIGlobal.instance.topPopup();
		UIGlobal.instance.removeModalDialog(popup, false);
		UIGlobal.instance.popPopup();
	}

	public bool ShowingPopup()
	{
		return UIGlobal.instance.topPopup() != null;
	}
}
