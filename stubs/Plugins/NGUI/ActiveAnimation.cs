// Stand-in for the NGUI UI framework's ActiveAnimation, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Watches an animation that it started and, while enabled, runs onFinished once the animation has
/// stopped playing. Disabling it pauses the watch.
/// </summary>
public class ActiveAnimation : MonoBehaviour
{
    /// <summary>The watcher whose onFinished delegates are running.</summary>
    public static ActiveAnimation current;

    public List<EventDelegate> onFinished = new List<EventDelegate>();

    Animation mAnim;

    /// <summary>Plays a clip (the default one when clipName is null) and watches it.</summary>
    public static ActiveAnimation Play(Animation anim, string clipName)
    {
        if (anim == null) return null;
        ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
        if (aa == null) aa = anim.gameObject.AddComponent<ActiveAnimation>();
        aa.mAnim = anim;
        aa.onFinished.Clear();
        if (string.IsNullOrEmpty(clipName)) anim.Play();
        else anim.Play(clipName);
        aa.enabled = true;
        return aa;
    }

    void Update()
    {
        if (mAnim == null || mAnim.isPlaying) return;
        mAnim = null;
        enabled = false;
        ActiveAnimation prev = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = prev; }
    }
}
