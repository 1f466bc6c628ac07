/*
 * Sets the scene ambient color and one light's color and intensity from the main camera's height
 * by blending height keyframes. OnEnable stores the component in the static instance field, which
 * OnDisable clears, and applies the blend once. UpdateColor can be called again to reapply it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapAmbientLightDriver : MonoBehaviour {
    public static MapAmbientLightDriver instance;

    [System.Serializable]
    public class AmbientLightData {
        public float m_Pos;
        public Color m_AmbientColor;
        public Color m_DirectionalColor;
        public float m_DirectionalIntensity;
    }

    public Light m_AmbientLight;

    [Header("Ambient light data, edit using Renrobex -> Edit map light data")]
    public List<AmbientLightData> m_AmbientLightData;

    void OnEnable() {
        instance = this;
        UpdateColor();
    }

    void OnDisable() {
        instance = null;
    }

    public void UpdateColor() {
        // Entries must be sorted by ascending m_Pos. If the camera is above every entry, the loop
        // ends and nothing is changed.
        float fPos = Camera.main.transform.position.y;

        AmbientLightData prev = null;
        foreach(AmbientLightData data in m_AmbientLightData) {
            if(prev == null) {
                prev = data;
            }
            if(data.m_Pos > fPos) {
                // Example: prev at 0, data at 10 and the camera at 2.5 give 0.25.
                float fInterp = (fPos - prev.m_Pos) / (data.m_Pos - prev.m_Pos);
                // If the first entry is already above the camera, prev and data are the same
                // entry. Forcing 0 avoids dividing by zero and uses that entry as it is.
                if(data == prev) {
                    fInterp = 0;
                }

                float fDirectional = data.m_DirectionalIntensity * fInterp + prev.m_DirectionalIntensity * (1.0f - fInterp);

                RenderSettings.ambientLight = ColorInterp(prev.m_AmbientColor, data.m_AmbientColor, fInterp);
                m_AmbientLight.color = ColorInterp(prev.m_DirectionalColor, data.m_DirectionalColor, fInterp);
                m_AmbientLight.intensity = fDirectional;
                return;
            }
            prev = data;
        }
    }

    public Color ColorInterp(Color a, Color b, float interp) {
        Color output = new Color();
        output.r = b.r * interp + a.r * (1.0f - interp);
        output.g = b.g * interp + a.g * (1.0f - interp);
        output.b = b.b * interp + a.b * (1.0f - interp);
        return output;
    }
}
