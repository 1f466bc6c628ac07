/*
 * On start, builds as a child the prefab the game resources list for the active collectible type.
 */
using UnityEngine;

public class ObjectiveIcon : MonoBehaviour {

    void Start() {
        SetLevelObjectiveView();
    }

    void SetLevelObjectiveView() {
        ObjectiveInfo resInfo = Game.Get.GetComponent<GameRes>().GetObjectiveInfo(Game.Get.GetActiveCollectibleType());
        Prefabber.Build(resInfo.m_Prefab, transform, true, false);
    }
}
