using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Loading-screen hints from the bundled list, merged with a downloaded list keyed by m_UniqueID.
/// Picks are spread evenly by play count.
/// </summary>
public class LoadingHintRes : SimpleRes<LoadingHintRes>, CDNImportable, SimpleRes<LoadingHintRes>.LoadSave {
    [System.Serializable]
    public class LoadingHint {
        public string m_UniqueID;
        public string m_ResourcePath;
        public bool m_OnlyAvailableViaLevelData = false;
        public int m_MinLevel = 0;
        public int m_MaxLevel = 10000;
        public List<PuzzleLevel.CollectibleRequirement.CTypes> m_PlayOnlyBefore;
        public List<PuzzleLevel.CollectibleRequirement.CTypes> m_DontPlayBefore;
        public List<Game.eStates> m_OnlyPlayLoadingInto;
        public List<Game.eStates> m_DontPlayLoadingInto;
        public List<Game.eStates> m_OnlyPlayLoadingOutOf;
        public List<Game.eStates> m_DontPlayLoadingOutOf;
        public List<string> m_Qualifications;
        public bool m_RequireAllListedQualifications;

        public bool IsAvailable() {
            if (string.IsNullOrEmpty(m_ResourcePath)) return false;
            // A path starting with '@' names an asset bundle after the '@'; any other path is
            // taken as bundled with the app.
            if (m_ResourcePath[0] != '@') return true;    // Always available to bundled path
            return ZAssetBundleSystem.IsFetched(m_ResourcePath.Substring(1));
        }

        public bool IsQualified() {
            // No qualifications required
            if (m_Qualifications == null || m_Qualifications.Count == 0) return true;
            // If all are required, start qualified and any miss disqualifies
            // If any one suffices, start unqualified and any hit qualifies
            bool ret = m_RequireAllListedQualifications;

            // Test to qualifications. If required foreach false or optional foreach true, set the resulting qualified state accordingly.
            foreach (string q in m_Qualifications) {
                bool qq = GameConfig.Get.qualifies(q);

                // With all required this works out to ret && qq. With any one enough it works out
                // to ret || qq. Example: any-mode with results false, true gives false, then true.
                ret = (qq && ret) || ((ret || qq) && !m_RequireAllListedQualifications);
            }
            return ret;
        }
    }

    public List<LoadingHint> m_LoadingHints;
    List<LoadingHint> m_Options = new List<LoadingHint>();
    Game.eStates m_LastRequestedGameState = Game.eStates.none;
    int m_UsingChoice = 0;
    LoadingHint m_Choice;
    Dictionary<string, int> m_PlayCounts;
    
	public void Import () {
		LoadingHintRes.Get.Merge(this);
		DynamicStringSystem.instance.BuildStringsFromFile("@"+GameConfig.getValue<string>("LoadingHintResAssetBundle","loadinghints")+"/strings");
	}
	/// <summary>
	/// A hint with an ID already listed replaces the entry in place and keeps its play count. A new
	/// ID is appended with a count of 0, so Load must have created m_PlayCounts first.
	/// </summary>
	public void Merge (LoadingHintRes cdn) {
		foreach(LoadingHint lh in cdn.m_LoadingHints) {
            bool found = false;
            for (int i = 0; i < m_Options.Count; i++) {
                if (m_Options[i].m_UniqueID == lh.m_UniqueID) {
                    found = true;
                    m_Options[i] = lh;
                    break;
                }
            }
            if(!found) {
                m_Options.Add(lh);
                m_PlayCounts.Add(lh.m_UniqueID, 0);
            }
        }
    }
    public static LoadingHintRes Get {
        get {
            if(LoadingHintRes.instance == null) {
                LoadingHintRes.LoadInstance("LoadingHints/LoadingHintRes");
            }
            return LoadingHintRes.instance;
        }
    }
    public void Load() {
        m_Options.Clear();
        m_Options.AddRange(m_LoadingHints);
        ZEventSystem.AddListener<GameRequestStateEvent>(OnGameRequestStateEvent);
        // Two hints with the same m_UniqueID in m_LoadingHints make Add throw here.
        m_PlayCounts = new Dictionary<string,int>();
        for (int i = 0; i < m_Options.Count; i++) {
            m_PlayCounts.Add(m_Options[i].m_UniqueID, 0);
        }
        // The downloaded hint list loads after the counts exist, because Merge adds counts for new
        // IDs.
        LoadingHintRes cdnlhr = Prefabber.Load<LoadingHintRes>("@" + GameConfig.getValue<string>("LoadingHintResAssetBundle", "loadinghints") + "/LoadingHintRes");
        if (cdnlhr != null) Merge(cdnlhr);
    }
    public void Save() {
        ZEventSystem.RemoveListener<GameRequestStateEvent>(OnGameRequestStateEvent);
    }
    void OnGameRequestStateEvent(GameRequestStateEvent e) {
        m_LastRequestedGameState = e.requestState;
    }
    public GameObject GetPrefab() {
        string forcedHintToUse = string.Empty;

        // When pulling up the hints during puzzle loading 
        PuzzleContext pc = Game.Get.puzzleContext;
        if (pc==null) {
            forcedHintToUse = Game.Get.selected != null ? Game.Get.selected.forcehint : string.Empty;
        }else {
            forcedHintToUse = pc.activeCustomLevelInfo.forcehint;
        }
        
        // While a pick is held, every caller gets the same hint until each one has called
        // FinishedLoading.
        if (m_Choice == null) {
            List<LoadingHint> availableOptions = new List<LoadingHint>();
            int leastPlayed = int.MaxValue;

            for (int i = 0; i < m_Options.Count; i++) {
                LoadingHint opt = m_Options[i];

                // Test the hint for availability (local resource extant)
                if (!opt.IsAvailable()) continue;

                // Test the hint for qualification (user account setting determined dev switch)
                if (!opt.IsQualified()) continue;

                // If the hint is being forced for use from level data...
                if (opt.m_UniqueID == forcedHintToUse) {
                    // A forced hint drops every earlier candidate and stops the scan. It still has
                    // to pass the availability and qualification checks above.
                    availableOptions.Clear();
                    availableOptions.Add(opt);
                    break;
                }
                
                // This hint is not to be offered in the case of non-pinned hint levels
                if (opt.m_OnlyAvailableViaLevelData) continue;

                // This hint is qualified for availability as a random hint within the configured range
                if (Game.Get.selected != null && (Game.Get.selected.levelIndex < opt.m_MinLevel || Game.Get.selected.levelIndex > opt.m_MaxLevel)) continue;

                // Test for last requested game state...
                if (opt.m_OnlyPlayLoadingInto!=null && opt.m_OnlyPlayLoadingInto.Count>0 && !opt.m_OnlyPlayLoadingInto.Contains(m_LastRequestedGameState)) continue;
                if (opt.m_DontPlayLoadingInto!=null && opt.m_DontPlayLoadingInto.Contains(m_LastRequestedGameState)) continue;

                // Test for current game state...
                if (opt.m_OnlyPlayLoadingOutOf != null && opt.m_OnlyPlayLoadingOutOf.Count > 0 && !opt.m_OnlyPlayLoadingOutOf.Contains(Game.Get.gameState)) continue;
                if (opt.m_DontPlayLoadingOutOf != null && opt.m_DontPlayLoadingOutOf.Contains(Game.Get.gameState)) continue;

                // Test pre game settings
                if (Game.Get.selected != null) {
                    // A play-only-before list rules a hint out both for collectible types it does
                    // not list and whenever the loading is not into the puzzle state.
                    if (opt.m_PlayOnlyBefore != null && opt.m_PlayOnlyBefore.Count>0 && (!opt.m_PlayOnlyBefore.Contains(Game.Get.selected.collectibleType) || m_LastRequestedGameState != Game.eStates.puzzle)) continue;
                    if (opt.m_DontPlayBefore != null && opt.m_DontPlayBefore.Contains(Game.Get.selected.collectibleType)) continue;
                }

                // Only the least played hints are kept as candidates
                if (leastPlayed < m_PlayCounts[opt.m_UniqueID])
                    continue;
                // A lower count starts a new candidate list. Example: counts 2, 1, 1 leave the
                // last two hints.
                if (m_PlayCounts[opt.m_UniqueID] < leastPlayed) {
                    availableOptions.Clear();
                    leastPlayed = m_PlayCounts[opt.m_UniqueID];
                }

                availableOptions.Add(opt);
            }

            if (availableOptions.Count > 0) {
                // Now choose a random hint from the available list. It will be spawned when the loader finishes, and concealed when everything is done.
                m_Choice = AIUtils.RandomElement<LoadingHint>(availableOptions);

                // Increment the play counter for that value
                m_PlayCounts[m_Choice.m_UniqueID]++;
            }
        }
        // When no hint qualifies, m_Choice stays null and no prefab is returned.
        m_UsingChoice++;
        return m_Choice != null ? Prefabber.LoadGameObject(m_Choice.m_ResourcePath) : null;
    }

    /// <summary>
    /// Each GetPrefab must be matched by one call here. The held pick clears only when the count
    /// gets back to 0.
    /// </summary>
    public void FinishedLoading() {
        m_UsingChoice--;
        if (m_UsingChoice == 0) m_Choice = null;
    }
}
