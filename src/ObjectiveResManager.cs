/*
 * Registry and loader for objective resources keyed by string ID. The serialized info list maps
 * each ID to a resource path, and Start copies it into a lookup. A resource can then be loaded
 * synchronously by ID, or asynchronously for every collectible type a puzzle level needs. Each
 * load instantiates a copy of the asset, calls Setup on it and caches the copy by ID, so later
 * requests reuse it until UnloadAll destroys the copies. Awake sets the static instance that other
 * components use.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectiveResManager : MonoBehaviour {
    public static ObjectiveResManager instance { get; private set; }

    /// <summary>
    /// Reaches only resources already loaded; ones loaded afterwards don't get this size from here.
    /// </summary>
    public void SetPoolBoardSize(int nBoardSize) {
        foreach (var v in m_pLoadedObjectiveResDictionary.Values) {
            v.SetupObjectPoolsBoardSize(nBoardSize);
        }
    }

    [System.Serializable]
    public class Info {
        public string m_ID;

        [Resource(typeof(ObjectiveBaseRes))]
        public string m_Resource;
    }

    public List<Info> m_ObjectiveInfoList;

    private Dictionary<string, Info> m_pObjectiveInfoDictionary = new Dictionary<string, Info>();
    private Dictionary<string, ObjectiveBaseRes> m_pLoadedObjectiveResDictionary = new Dictionary<string, ObjectiveBaseRes>();

    void Awake() {
        instance = this;
    }

    void Start() {
        foreach (var pObjectiveInfo in m_ObjectiveInfoList) {
            string sID = pObjectiveInfo.m_ID;

            // The indexer lets a later entry with the same ID replace an earlier one.
            m_pObjectiveInfoDictionary[sID] = pObjectiveInfo;
        }
    }

    /// <summary>
    /// Returns null for an unknown ID, and for every ID before Start has filled the lookup.
    /// </summary>
    private Info GetObjectiveResInfo(string sID) {
        Info pInfo = null;
        m_pObjectiveInfoDictionary.TryGetValue(sID, out pInfo);
        if (pInfo == null) { return null; }

        return pInfo;
    }

    /// <summary>
    /// Uses each collectible type's enum name as the ID, skips types already loaded or without
    /// info, starts all loads at once, then waits on each in turn so the caller resumes after all
    /// have finished.
    /// </summary>
    public IEnumerator crLoadRequiredObjectiveRes(PuzzleLevel pPuzzleLevel) {
        Coroutine[] aLoads = null;
        int nNumLoads = 0;

        for (int i = 0; i < pPuzzleLevel.m_Collectibles.Count; ++i) {
            PuzzleLevel.CollectibleRequirement pCollectibleReq = pPuzzleLevel.m_Collectibles[i];
            string sID = pCollectibleReq.m_Type.ToString();

            if (m_pLoadedObjectiveResDictionary.ContainsKey(sID)) {
                continue;
            }

            Info pInfo = GetObjectiveResInfo(sID);
            if (pInfo == null) {
                continue;
            }

            // Sized to the collectible count, the most loads possible, and allocated only when at
            // least one load is needed.
            aLoads = aLoads ?? new Coroutine[pPuzzleLevel.m_Collectibles.Count];
            aLoads[nNumLoads] = StartCoroutine(crLoadObjectiveRes(sID, pInfo));
            ++nNumLoads;
        }

        for (int i = 0; i < nNumLoads; ++i) {
            // Yielding a Coroutine waits for it to finish; since all loads were started earlier,
            // the total wait is about the longest single load.
            yield return aLoads[i];
        }
    }

    private IEnumerator crLoadObjectiveRes(string sID, Info pInfo) {
            ResourceRequest oRequest = AIUtils.LoadResAsync<GenericObjectBaseRes>(pInfo.m_Resource);
            yield return oRequest;
            GenericObjectBaseRes pLoadedResource = oRequest.asset as GenericObjectBaseRes;

            // Setup runs on an instantiated copy, leaving the asset loaded from Resources
            // unchanged.
            ObjectiveBaseRes pInstantiatedResource = Instantiate(pLoadedResource) as ObjectiveBaseRes;

            pInstantiatedResource.Setup();

            m_pLoadedObjectiveResDictionary[sID] = pInstantiatedResource;
    }

    /// <summary>
    /// Synchronous counterpart; does nothing if the ID is already cached or has no info.
    /// </summary>
    public void LoadObjectiveRes(string sID) {
        if (m_pLoadedObjectiveResDictionary.ContainsKey(sID)) {
            return;
        }
        Info pInfo = GetObjectiveResInfo(sID);
        if (pInfo == null) {
            return;
        }

        GenericObjectBaseRes pLoadedResource = AIUtils.LoadRes<GenericObjectBaseRes>(pInfo.m_Resource);

        ObjectiveBaseRes pInstantiatedResource = Instantiate(pLoadedResource) as ObjectiveBaseRes;
        pInstantiatedResource.Setup();

        m_pLoadedObjectiveResDictionary[sID] = pInstantiatedResource;
    }

    /// <summary>
    /// After this, the next load of any ID builds a fresh copy.
    /// </summary>
    public void UnloadAll() {
        foreach (var v in m_pLoadedObjectiveResDictionary) {
            Destroy(v.Value);
        }
        m_pLoadedObjectiveResDictionary.Clear();
    }

    /// <summary>
    /// Returns null until an ID's load has finished, since async loads add their entry only on
    /// completion.
    /// </summary>
    public ObjectiveBaseRes GetLoadedObjectiveRes(string sID) {
        ObjectiveBaseRes pObjectiveRes = null;
        m_pLoadedObjectiveResDictionary.TryGetValue(sID, out pObjectiveRes);

        return pObjectiveRes;
    }

    public void TrySetupObjectPoolsForAllLoaded() {
        foreach (var pLoadedObjectiveRes in m_pLoadedObjectiveResDictionary) {
            pLoadedObjectiveRes.Value.TrySetupObjectPools();
        }
    }
}
