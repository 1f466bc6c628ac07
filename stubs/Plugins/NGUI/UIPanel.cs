// Stand-in for the NGUI UI framework's UIPanel, written from the game's callers.
using UnityEngine;

/// <summary>
/// The root of a group of widgets: alpha, sorting layer and an optional clip region
/// (centre x, y and size z, w in the panel's space) that scrolling moves by its clip offset.
/// </summary>
public class UIPanel : MonoBehaviour
{
    public delegate void OnClippingMoved(UIPanel panel);

    public enum Clipping { None, SoftClip, ConstrainButDontClip }

    /// <summary>Called whenever the clip offset moves.</summary>
    public OnClippingMoved onClipMove;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] Clipping mClipping = Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] string mSortingLayerName;

    /// <summary>Name of the sorting layer the panel draws in.</summary>
    public string sortingLayerID { get { return mSortingLayerName; } set { mSortingLayerName = value; } }

    void Awake()
    {
        UICamera.Hook();
    }

    public GameObject cachedGameObject { get { return gameObject; } }

    /// <summary>The clip region as set, before the clip offset.</summary>
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set
        {
            if (mClipOffset.x == value.x && mClipOffset.y == value.y) return;
            mClipOffset = value;
            if (onClipMove != null) onClipMove(this);
        }
    }

    /// <summary>The clip region moved by the clip offset; an unclipped panel spans the screen.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            if (mClipping == Clipping.None)
                return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height);
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    /// <summary>Whether a world position lies inside the clip region (always, when not clipping).</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (mAlpha < 0.001f) return false;
        if (mClipping == Clipping.None || mClipping == Clipping.ConstrainButDontClip) return true;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        Vector4 r = finalClipRegion;
        return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
    }
}
