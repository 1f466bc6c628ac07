/*
 * Moves an object vertically against camera motion for a parallax effect. It stays registered in
 * Map.Get.m_RegisteredMapParallaxObjects while enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapParallaxObject : MonoBehaviour {
    public float m_Ratio;
    float m_ScreenRange;
    int m_ExtraCameraRange = 5;

    public virtual void Start () {
        m_ScreenRange = Camera.main.orthographicSize + m_ExtraCameraRange;

        // Example: orthographic size 10 gives a range of 15, and ratio 0.5 gives 15 / 1.5 * 0.5 =
        // 5, so the object is moved 5 units away from the camera.
        float fOffset = m_ScreenRange / (1.0f + m_Ratio) * m_Ratio; // amount to move 
        Vector3 camPos = Camera.main.transform.position;
        fOffset = Mathf.Sign(camPos.y - transform.position.y) * fOffset;
        transform.position -= new Vector3(0.0f, fOffset, 0.0f);
	}
	
    void OnEnable() {
        Map.Get.m_RegisteredMapParallaxObjects.Add(this);
    }

    void OnDisable() {
        Map.Get.m_RegisteredMapParallaxObjects.Remove(this);
    }
	
	public virtual void CameraMoved(float dist) {
        float y = transform.position.y;
        float CameraPos = Camera.main.transform.position.y;
        // Only objects within range of the camera are shifted.
        if(CameraPos - m_ScreenRange < y && CameraPos + m_ScreenRange > y) {
           transform.position -= new Vector3(0.0f, dist * m_Ratio, 0.0f);
        }
	}
}
