// Stand-in for the NGUI UI framework's TweenPosition, written from the game's callers.
using UnityEngine;

/// <summary>Tweens the local position from "from" to "to".</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }
}
