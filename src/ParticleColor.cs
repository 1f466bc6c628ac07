/*
 * Applies one color to every listed particle trail; BossManager calls it to tint thrown splashes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ParticleColor : MonoBehaviour {
    public List<ParticleTrail> m_ParticleTrails;
    public void SetColor(Color color) {
        for (int i = 0; i < m_ParticleTrails.Count; ++i) {
            m_ParticleTrails[i].m_Color = color;
        }
    }
}
