/*
 * Places the object by sampling its Animation's default clip at a time equal to the highest
 * reached level index plus one, and holding it there; level index 4 samples second 5.
 */
using UnityEngine;

public class MapLevelCharacterPosition : MonoBehaviour {
    void Start() {
        SamplePosition();
    }

    void SamplePosition() {
        int nLevel = Game.Get.progressTracking.maxLevel.levelInfo.levelIndex + 1;
        if(GetComponent<Animation>() != null) {
            AnimationState state = GetComponent<Animation>()[GetComponent<Animation>().clip.name];
            state.time = nLevel;
            state.speed = 0.0f;
            GetComponent<Animation>().Play();
            GetComponent<Animation>().Sample();
            GetComponent<Animation>().Stop();
        }
    }
}
