/*
 * Decorate objective resource: a serialized list of cakes, each with width, height and level
 * prefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObjectiveDecorateRes : ObjectiveBaseRes {
    [System.Serializable]
    public class CakeInfo {
        public int m_Width;
        public int m_Height;
        public List<GameObject> m_CakeLevels;
    }

    public List<CakeInfo> m_Cakes;
}
