/*
 * Build-path objective resource: two piece effects plus four getters, each fetching a base prefab
 * by a fixed key through GetBasePrefab.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectiveBuildPathRes : ObjectiveBaseRes {
    public PieceEffect m_CreateEntryEffect;
    public PieceEffect m_DestroyEntryEffect;

    public GameObject GetPathFollowerPrefab() {
        return GetBasePrefab(@"Follower");
    }
    public GameObject GetPathEntrancePrefab() {
        return GetBasePrefab(@"Entrance");
    }
    public GameObject GetPathExitPrefab() {
        return GetBasePrefab(@"Exit");
    }
    public GameObject GetHighlightBorderPrefab() {
        return GetBasePrefab(@"HighlightBorder");
    }
}
