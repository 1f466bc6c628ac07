/*
 * Each time it is enabled, applies one sorting order to the optional mesh renderer and the
 * particle system's renderer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OverrideMeshSortingOrder : MonoBehaviour {
    public MeshRenderer m_Renderer;
    public ParticleSystem m_Particles;

    public int m_SortingOrder;

    void OnEnable() {
        if (m_Renderer != null) {
            m_Renderer.sortingOrder = m_SortingOrder;
        }

        if (m_Particles != null) {
            m_Particles.GetComponent<Renderer>().sortingOrder = m_SortingOrder;
        }
    }
}
