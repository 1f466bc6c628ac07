/*
 * A pooled map node for one level or viral gate. Set gets the lock state, objective type and stars
 * from a progress callback, which by default is MainProgress over saved progress. It then updates
 * the button, lock, stars, number labels, friend icon and gate locks. While enabled, the node
 * repeats parts of this work on progress, unlock, logout, sync and quest events unless
 * DisableUpdateFromEvents turns that off. MapNodePool keeps one pool per prefab and hands out
 * nodes under a given parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(UIFacebookFriend))]
public class MapNode : ZPooledGameObject {
    /// <summary>
    /// Each newly built node is deactivated, which for a MapNode places it in the available list,
    /// and is given the prefab's local scale.
    /// </summary>
    public class Pool : ZPool {
        public Pool(GameObject prefab, Transform tParent, int PrebuildOverride = 0) : base(prefab, tParent, PrebuildOverride) {
        }

        protected override void build(ZPooledGameObject zp) {
            zp.deactivate();
            if(m_prefab != null)
                zp.transform.localScale = m_prefab.transform.localScale;
        }
    }

    /// <summary>
    /// The parts of one quest lock on a gate. UpdateViralGateLocks chooses check, lock or reminder
    /// for each.
    /// </summary>
    [System.Serializable]
    public class ViralGateLock {
        public GameObject m_GameObject;
        public GameObject m_LockIcon;
        public GameObject m_CheckIcon;
        public GameObject m_Reminder;
    }

    /// <summary>
    /// SetNodeIcon uses the first entry whose m_Type matches. m_ViralGateInfo is used for gates and
    /// for type None.
    /// </summary>
    [System.Serializable]
    public class ObjectiveNodeInfo {
        public PuzzleLevel.CollectibleRequirement.CTypes m_Type;
        public Material m_Material;
        public Color m_NumberColor;
        public GameObject m_Icon;
    }

    /// <summary>
    /// One object per star count. Set shows at most one of them, m_Stars[nStars - 1].
    /// </summary>
    public List<GameObject> m_Stars;
    public GameObject m_Lock;
    public UILabel m_MainTextMesh;
    public List<UILabel> m_LevelNumber;
    public UIButtonZ m_ButtonZ;
    public MeshRenderer m_ApplyNodeMaterialTo;
    public Transform m_IconParent;
    public Transform m_UnlockEffectParent;
    public GameObject m_UnlockEffect;
    public Animation m_UnlockAnimation;
    public GameObject m_UnlockObscurer;
    public List<ViralGateLock> m_ViralGateLocks;
    public List<ObjectiveNodeInfo> m_ObjectiveInfo;
    public ObjectiveNodeInfo m_ViralGateInfo;

    public int levelIndex { get; private set; }
    public PuzzleLevel.CollectibleRequirement.CTypes type { get; set; }
    public bool isViralGate { get; private set; }

    /// <summary>
    /// When true, every event handler returns at once, so only direct calls update the node.
    /// </summary>
    private bool m_DisableUpdateFromEvents = false;
    /// <summary>
    /// Marks that this node added to Map.m_NumMapNodeFacebookiconsBuilt, so a rebuild takes its
    /// count back off exactly once.
    /// </summary>
    private bool m_ShowingFriendProgress = false;

    /// <summary>
    /// When these are null, Set and setupFriendProgress fall back to MainProgress and
    /// FriendMainProgress. OnDisable clears both, so a node reused from the pool uses the defaults
    /// until SetCustomCallbacks is called again.
    /// </summary>
    private ProgressCallback m_progressCallback = null;
    private FriendProgressCallback m_friendProgressCallback = null;
    /// <summary>
    /// This class never reads the bool results of either delegate.
    /// </summary>
    public delegate bool ProgressCallback(int nLevel, out PuzzleLevel.CollectibleRequirement.CTypes type, out bool bLocked, out int nStars);
    public delegate bool FriendProgressCallback(int nLevelIndex, out zUser friend, out bool bMultiple);
    private ZEventBank m_EventBank;

    private GameObject m_IconInstance = null;

    /// <summary>
    /// A new ZEventBank is made on each enable, and all its listeners are removed on disable.
    /// </summary>
    void OnEnable() {
        m_EventBank = new ZEventBank(ZEventBank.Listener<UnlockLevelsEvent>(OnUnlockLevelsEvent),
                                    ZEventBank.Listener<ProgressUpdatedEvent>(OnProgressUpdatedEvent),
                                    ZEventBank.Listener<LogoutEvent>(OnLogoutEvent),
                                    ZEventBank.Listener<SyncResultEvent>(OnSyncResultEvent),
                                    ZEventBank.Listener<QuestCompletedEvent>(OnQuestCompletedEvent));
    }

    void OnDisable() {
        m_EventBank.RemoveAll();
        m_progressCallback = null;
        m_friendProgressCallback = null;
    }

    void OnUnlockLevelsEvent(UnlockLevelsEvent e) {
        if(m_DisableUpdateFromEvents) {
            return;
        }
        // Level and progress changes re-run Set with the stored level and gate flag, but leave the
        // friend icon as it is.
        Set(levelIndex, isViralGate, false);
    }

    /// <summary>
    /// Logout and sync only rebuild the friend icon.
    /// </summary>
    void OnLogoutEvent(LogoutEvent e) {
        if(m_DisableUpdateFromEvents) {
            return;
        }
        setupFriendProgress();
    }

    void OnProgressUpdatedEvent(ProgressUpdatedEvent e) {
        if(m_DisableUpdateFromEvents) {
            return;
        }
        Set(levelIndex, isViralGate, false);
    }

    void OnSyncResultEvent(SyncResultEvent e) {
        if(m_DisableUpdateFromEvents) {
            return;
        }
        setupFriendProgress();
    }

    void OnQuestCompletedEvent(QuestCompletedEvent e) {
        if(m_DisableUpdateFromEvents) {
            return;
        }
        // Quest completion only changes the gate locks.
        UpdateViralGateLocks();
    }

    /// <summary>
    /// Rebuilds this node's friend icon. The old icon and its count are cleared first, and a node
    /// at level 0 gets no icon. Friend data comes from the custom callback, or from
    /// FriendMainProgress, for levelIndex - 1. A new icon is set up only while the shared count is
    /// at most 100.
    /// </summary>
    void setupFriendProgress() {
        // check if we have a facebook icon component
        UIFacebookFriend icon = gameObject.GetComponent<UIFacebookFriend>();
        if(icon != null) {
            if(m_ShowingFriendProgress == true) {
                Map.m_NumMapNodeFacebookiconsBuilt--;
                m_ShowingFriendProgress = false;
            }
            icon.Clear();
            if(levelIndex > 0) {
                bool bMultipleUsers = false;
                zUser la = null;
                
                bool bIgnoreShowForViralGate = false;
                if(m_friendProgressCallback == null) {
                    FriendMainProgress(levelIndex - 1, out la, out bMultipleUsers);
                } else {
                    m_friendProgressCallback(levelIndex - 1, out la, out bMultipleUsers);
                }

                // On the last level or beyond, a friend who finished all content is added. If a
                // friend was already found, the icon is drawn as a stack.
                if(levelIndex >= Game.Get.puzzleLevelGame.levelCount - 1) {
                    // get friend that finished the level
                    bool bMultiFinish = false;
                    zUser lfinish = zFriendFlixFriendDataManager.instance.findFriendFinishedContent(ref bMultiFinish);

                    if(la == null) {
                        la = lfinish;
                        bMultipleUsers = bMultiFinish;
                    } else if(lfinish != null) {
                        // show stacked icons on this node
                        bMultipleUsers = true;
                    }
                }

                if(la != null) {
                    LevelInfo curNode = new LevelInfo(levelIndex, false); 
                    
                    bool bShow = true;
                    // With bIgnoreShowForViralGate left false, a viral gate gets bShow false and a
                    // last-of-chapter node with quests gets true.
                    if((curNode.isLastLevelOfChapter && curNode.hasQuests) || isViralGate) {
                        //only show viral gate icons and icons on regular nodes
                        bShow = !isViralGate ? !bIgnoreShowForViralGate : bIgnoreShowForViralGate;
                    }

                    if(bShow && Map.m_NumMapNodeFacebookiconsBuilt <= 100) {
                        icon.Setup(la, zUser.data.FacebookIcon.ToString(), null);
                        if(icon.icon != null) {
                            icon.icon.adjustForMap();
                            icon.icon.showBoarderStack(bMultipleUsers);
                        }
                        m_ShowingFriendProgress = true;

                        Map.m_NumMapNodeFacebookiconsBuilt++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Default progress source. A level with no progress entry is locked, and so is level 0 while
    /// the saved LastMovedToMapStop is -1. A locked level has 0 stars. The type falls back to None
    /// when the entry or its level info is missing. It returns true in every case.
    /// </summary>
    bool MainProgress(int nLevel, out PuzzleLevel.CollectibleRequirement.CTypes type, out bool bLocked, out int nStars) {
        ProgressTracking.Level pl = Game.Get.progressTracking.GetLevel(nLevel);

        int nLastMovedToMapStop = LocalSaveData.getInt("LastMovedToMapStop", 0);

        bLocked = 
            ((pl == null) || (nLevel == 0 && nLastMovedToMapStop == -1));
        
        nStars = (bLocked) ? 0 : pl.stars;

        type = (pl != null && pl.levelInfo != null) ? pl.levelInfo.collectibleType : PuzzleLevel.CollectibleRequirement.CTypes.None;

        return true;
    }

    /// <summary>
    /// Default friend source, reading friend progress at nLevel - 1. Since setupFriendProgress
    /// passes levelIndex - 1, node 5 reads entry 3. With no entry, friend is null and the result is
    /// false.
    /// </summary>
    bool FriendMainProgress(int nLevel, out zUser friend, out bool bMultipleFriendsOnLevel) {
        zFriendFlixFriendDataManager.FriendProgress fp = zFriendFlixFriendDataManager.instance.getFriendProgress(nLevel - 1);
        if(fp != null) {
            bMultipleFriendsOnLevel = fp.MultipleUsers;
            friend = fp.User;
            return fp.LastCompletedLevelIndex >= Game.Get.selectedLevelIndex;
        } else {
            bMultipleFriendsOnLevel = false;
            friend = null;
            return false;
        }
    }

    public void DisableUpdateFromEvents(bool bDisable) {
        m_DisableUpdateFromEvents = bDisable;
    }

    /// <summary>
    /// The callbacks last only until the node is next disabled.
    /// </summary>
    public void SetCustomCallbacks(ProgressCallback progressCallback, FriendProgressCallback friendProgressCallback = null) {
        m_progressCallback = progressCallback;
        m_friendProgressCallback = friendProgressCallback;
    }

    /// <summary>
    /// Gets type, lock and stars from the custom callback or from MainProgress, then applies them.
    /// </summary>
    public void Set(int nLevel, bool viralGate, bool bBuildFriendProgress) {
        PuzzleLevel.CollectibleRequirement.CTypes type;
        bool bLocked;
        int nStars; 
        if(m_progressCallback != null) {
            m_progressCallback(nLevel, out type, out bLocked, out nStars);
        } else {
            MainProgress(nLevel, out type, out bLocked, out nStars);
        }

        Set(nLevel, type, viralGate, bBuildFriendProgress, bLocked, nStars);
    }

    public void Set(int nLevel, PuzzleLevel.CollectibleRequirement.CTypes type, bool viralGate, bool bBuildFriendProgress, bool bLocked, int nStars) {
        // Level, gate flag and type are stored before Lock runs, because Lock and SetNodeIcon read
        // them.
        levelIndex = nLevel;

        isViralGate = viralGate;
        this.type = type;

        // The button carries the level index to the click handler, and gates send a different
        // command.
        m_ButtonZ.m_IntData = nLevel;
        m_ButtonZ.m_ClickCommand = !isViralGate ? "map point" : "map viral gate";

        Lock(bLocked, false);

        foreach(GameObject star in m_Stars) {
            star.SetActive(false);
        }

        if(!isViralGate) {
            // Labels and the object name are 1-based, so index 0 shows 1.
            name = (nLevel + 1).ToString();
            foreach(UILabel label in m_LevelNumber) {
                label.gameObject.SetActive(true);
                label.text = name;
            }
            // Precondition: nStars is at most m_Stars.Count. For example, 3 stars shows only
            // m_Stars[2].
            if(nStars > 0)
                m_Stars[nStars - 1].SetActive(true);
        } else {
            foreach(UILabel label in m_LevelNumber) {
                label.gameObject.SetActive(false);
            }
        }

        if(bBuildFriendProgress) {
            setupFriendProgress();
        }

        // Runs last because it depends on isViralGate, which is set above.
        UpdateViralGateLocks();
    }

    /// <summary>
    /// Non-gate nodes hide all locks. A gate that is the highest level, has quests and has its main
    /// level passed shows one slot per quest. Any other gate shows every slot checked if it lies
    /// before the highest level, and locked if not.
    /// </summary>
    private void UpdateViralGateLocks() {
        if(!isViralGate) {
            foreach(ViralGateLock gate in m_ViralGateLocks) {
                gate.m_GameObject.SetActive(false);
            }
            return;
        }

        if(Game.Get != null && Game.Get.progressTracking != null) {
            ProgressTracking.Level largestAvailableClearedLevel = Game.Get.progressTracking.maxLevel;

            bool bIsLevelIndexLastClearedLevel = false;
            if(largestAvailableClearedLevel != null) {
                if(largestAvailableClearedLevel.levelInfo.hasQuests && largestAvailableClearedLevel.mainPassed && largestAvailableClearedLevel.levelInfo.levelIndex == levelIndex) {
                    bIsLevelIndexLastClearedLevel = true;
                }
            }
            
            if(bIsLevelIndexLastClearedLevel == true) {
                bool bShowOpenLocks = false;

                int nQuestCompleted = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);

                System.DateTime nextTime = zFriendFlixUser.getQuestNextTime(zCurrentUser.instance);

                // Locks may open when no quest is done yet, when the quest timer has passed, or
                // when the debug flag is set.
                if(nQuestCompleted == 0 || ((System.DateTime.Now.CompareTo(nextTime) > 0) || DebugMenu.GetBool("ViralGate/IgnoreQuestTimer", false))) {
                    bShowOpenLocks = true;
                }

                for(int i = 0; i < m_ViralGateLocks.Count; i++) {
                    bool bCompleted = nQuestCompleted > i;
                    // This works out to: not completed, and not (open and i at most
                    // nQuestCompleted). Example with 1 quest done, 3 slots and locks open: slot 0
                    // is checked, slot 1 shows the reminder and slot 2 is locked. When locks are
                    // not open, slot 1 is locked too.
                    bool bLockVisible = !bCompleted && !(bShowOpenLocks == true && !(nQuestCompleted < i));

                    UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_GameObject, true);
                    UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_CheckIcon, bCompleted);
                    UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_LockIcon, bLockVisible);
                    UIGlobal.setActiveSafe(m_ViralGateLocks[i].m_Reminder, !bLockVisible && !bCompleted);
                }
            } else {
                bool bPrevious = largestAvailableClearedLevel != null && levelIndex < largestAvailableClearedLevel.levelInfo.levelIndex;

                foreach(ViralGateLock gate in m_ViralGateLocks) {
                    UIGlobal.setActiveSafe(gate.m_GameObject, true);
                    UIGlobal.setActiveSafe(gate.m_Reminder, false);
                    UIGlobal.setActiveSafe(gate.m_CheckIcon, bPrevious);
                    UIGlobal.setActiveSafe(gate.m_LockIcon, !bPrevious);
                }
            }
        }
    }
    
    /// <summary>
    /// Spawns the unlock effect now and plays the sound 0.95 seconds later through a coroutine.
    /// </summary>
    public void UnlockFX() {
        Prefabber.Build(m_UnlockEffect, m_UnlockEffectParent, true);

        StartCoroutine(crDelayedUnlockAudio());
    }
    
    IEnumerator crDelayedUnlockAudio() {
        yield return new WaitForSeconds(.95f);
        zAudioController.Play("3StarJump");
    }

    /// <summary>
    /// For a gate asked to unlock, the lock is taken again from mainPassed of its level when that
    /// level has an entry. Its button collider is turned off once the highest level is past the
    /// gate. Normal nodes always enable their collider. A locked node hides its button and shows
    /// m_Lock.
    /// </summary>
    public void Lock(bool bLocked, bool bDoAnimatedUnlock) {
        if(isViralGate) {
            if(bLocked == false) {
                ProgressTracking progress = Game.Get.progressTracking;

                ProgressTracking.Level someLevel = progress.GetLevel(levelIndex);
                if(someLevel != null) {
                    bLocked = !someLevel.mainPassed;
                }

                bool bDisableButtonCollider = (progress.maxLevel.levelInfo.levelIndex > levelIndex);
                if(m_ButtonZ != null) {
                    m_ButtonZ.GetComponent<Collider>().enabled = !bDisableButtonCollider;
                }
            }
        } else {
            m_ButtonZ.GetComponent<Collider>().enabled = true;
        }

        if(m_ButtonZ != null && m_ButtonZ.gameObject != null) {
            m_ButtonZ.gameObject.SetActive(!bLocked);
        }
        
        if(m_Lock != null) {
            m_Lock.SetActive(bLocked);
        }

        if(!bLocked) {
            SetNodeIcon(type);

            // The animated unlock shows the obscurer, which the plain path hides.
            if(bDoAnimatedUnlock) {
                if(m_UnlockAnimation != null && !m_UnlockAnimation.Play("level_node_unlock")) {
                    // failed to play, maybe missing?
                }
                if(m_UnlockObscurer != null) {
                    m_UnlockObscurer.SetActive(true);
                }
            } else {
                if(m_UnlockObscurer != null) {
                    m_UnlockObscurer.SetActive(false);
                }
            }
        }
    }

    public enum eState {
        locked,
        unlocked,
        fx,
    }

    /// <summary>
    /// locked and unlocked go through Lock, with unlocked animated. fx only plays the effects and
    /// leaves the lock state alone.
    /// </summary>
    public void SetState(eState state) {
        switch(state) {
            case eState.locked:
            Lock(true, false);
                break;
            case eState.unlocked:
                Lock(false, true);
                break;
            case eState.fx:
                UnlockFX();
                break;
        }
    }

    /// <summary>
    /// Gates and type None use m_ViralGateInfo and drop any icon. Other types use the first
    /// matching entry and rebuild the icon. With no match, the material, color and icon stay as
    /// they were.
    /// </summary>
    void SetNodeIcon(PuzzleLevel.CollectibleRequirement.CTypes type) {
        if(isViralGate || type == PuzzleLevel.CollectibleRequirement.CTypes.None) {
            m_ApplyNodeMaterialTo.material = m_ViralGateInfo.m_Material;
            m_MainTextMesh.color = m_ViralGateInfo.m_NumberColor;
            ZDestroy.Destroy(m_IconInstance, 0.0f, true);
            m_IconInstance = null;
            return;
        }
        foreach(ObjectiveNodeInfo info in m_ObjectiveInfo) {
            if(info.m_Type == type) {
                m_ApplyNodeMaterialTo.material = info.m_Material;
                m_MainTextMesh.color = info.m_NumberColor;
                ZDestroy.Destroy(m_IconInstance, 0.0f, true);
                m_IconInstance = Prefabber.Build(info.m_Icon, m_IconParent.transform);
                break;
            }
        }
    }

    // pool members
    public override void deactivate() {
        // Parks the node at x -100 under the pool parent and marks it available again.
        transform.position = new Vector3(-100.0f, 0.0f, 0.0f);
        transform.parent = pool.m_tParent;
        pool.AddAvailable(this);
    }

    public override void activate() {
    }
}

public class MapNodePool {
    Transform m_NodeHolder;
    /// <summary>
    /// Keyed by prefab, with one pool each, built on first request.
    /// </summary>
    public Dictionary<GameObject, MapNode.Pool> pools;

    public MapNodePool(Transform nodeHolder) {
        m_NodeHolder = nodeHolder;
        pools = new Dictionary<GameObject, MapNode.Pool>();
    }

    public void BuildPoolForPrefab(GameObject prefab) {
        if(!pools.ContainsKey(prefab)) {
            MapNode.Pool pool = new MapNode.Pool(prefab, m_NodeHolder);
            pools.Add(prefab, pool);
        }
    }

    /// <summary>
    /// Takes a node from the prefab's pool, making the pool if needed, and moves it under tParent
    /// before AIUtils.ResetLocal is applied to it.
    /// </summary>
    public MapNode GetNode(GameObject prefab, Transform tParent) {
        BuildPoolForPrefab(prefab);
        MapNode node = (MapNode)pools[prefab].Get();
        node.transform.parent = tParent;
        AIUtils.ResetLocal(node.transform);
        return node;
    }
}
