/*
 * Declares objective resource assets: an empty base derived from GenericObjectBaseRes, a
 * board-reveal resource that indexes its serialized reveal list by type during setup, and the boss
 * resource holding the throw prefab and tint that BossManager uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectiveBaseRes : GenericObjectBaseRes {
}

public class ObjectiveBoardRevealRes : ObjectiveBaseRes {
    [System.Serializable]
    public class RevealInfo {
        public BoardReveal.Type m_Type;
        public GameObject m_Prefab;
        public int m_Width = 1;
        public int m_Height = 1; 
        public bool m_RotateAllowed;
    }

    public List<RevealInfo> m_RevealInfoList;

    private Dictionary<BoardReveal.Type, RevealInfo> m_pRevealInfoDictionary;

    /// <summary>
    /// Dictionary.Add throws if two list entries share a type, so each reveal type may appear only
    /// once.
    /// </summary>
    protected override void SetupInternal() {
        base.SetupInternal();

        m_pRevealInfoDictionary = new Dictionary<BoardReveal.Type, RevealInfo>();

        foreach (var v in m_RevealInfoList) {
            BoardReveal.Type eType = v.m_Type;

            m_pRevealInfoDictionary.Add(eType, v);
        }
    }

    /// <summary>
    /// Returns null for a type not in the list; the dictionary exists only after SetupInternal has
    /// run.
    /// </summary>
    public RevealInfo GetRevealInfo(BoardReveal.Type eType) {
        RevealInfo resultRevealInfo = null;
        m_pRevealInfoDictionary.TryGetValue(eType, out resultRevealInfo);
        return resultRevealInfo;
    }
}

public class ObjectiveBossRes : ObjectiveBaseRes {
    public GameObject m_bossThrowPrefab;
    public Color m_bossThrowColor;

}
