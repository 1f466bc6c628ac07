// Stand-in for the NGUI UI framework's SpringPanel, written from the game's callers.
using System;
using UnityEngine;

/// <summary>
/// Springs a scrolling panel to a local position over the next frames, moving its clip offset
/// the other way so the clip region stays put; a higher strength gets there sooner.
/// </summary>
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    UIPanel mPanel;

    /// <summary>Starts (or redirects) the spring on the panel's object.</summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        if (mPanel == null) mPanel = GetComponent<UIPanel>();
        float dt = Time.unscaledDeltaTime;
        Transform t = transform;
        Vector3 before = t.localPosition;
        // Closes a share of the remaining gap each frame: 1 - e^(-strength * dt / 20).
        float share = 1f - (float)Math.Exp(-strength * dt / 20f);
        Vector3 after = Vector3.Lerp(before, target, share);
        if (Vector3.Distance(after, target) < 0.1f)
        {
            after = target;
            enabled = false;
        }
        t.localPosition = after;
        if (mPanel != null)
        {
            Vector3 offset = after - before;
            Vector2 co = mPanel.clipOffset;
            co.x -= offset.x;
            co.y -= offset.y;
            mPanel.clipOffset = co;
        }
    }
}
