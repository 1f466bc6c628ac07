/*
 * Gives the parallax by scrolling the material's _ParallaxOffset instead of moving the object,
 * measuring offsets in renderer heights.
 */
using UnityEngine;

public class MapParallaxObjectShader : MapParallaxObject {
    float m_CurrentOffset;
    Material m_Mat;
    float m_Height;

    public override void Start() {
        m_Mat = GetComponent<Renderer>().material;
        m_Height = GetComponent<Renderer>().bounds.extents.y * 2;
        float fPos = transform.position.y - m_Height / 2;

        m_CurrentOffset = (Mathf.Abs(Camera.main.transform.position.y - fPos) * -m_Ratio ) / m_Height;

        m_Mat.SetFloat("_ParallaxOffset", Mathf.Repeat(m_CurrentOffset, 1.0f));
    }
    
    public override void CameraMoved(float dist) {
        m_CurrentOffset += (dist * -m_Ratio ) / m_Height;

        // Example: height 20, ratio 0.5 and dist 4 add -0.1 to an offset of 0, which Repeat turns
        // into 0.9.
        m_Mat.SetFloat("_ParallaxOffset", Mathf.Repeat(m_CurrentOffset, 1.0f));
    }
}
