// Stand-in for the NGUI UI framework's UIScrollView, written from the game's callers.
using UnityEngine;

/// <summary>
/// Scrolls the widgets under a clipping panel: moving the view shifts the panel's transform one way
/// and its clip offset the other, so the clip region stays put while the content moves.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Vertical;

    protected UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    /// <summary>Bounds of every widget under the view, in the view's space.</summary>
    public virtual Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform, false); }
    }

    protected virtual void Start()
    {
        if (mPanel == null) mPanel = GetComponent<UIPanel>();
        if (mPanel == null) Debug.LogWarning("UIScrollView " + name + " needs a UIPanel on the same object");
    }

    /// <summary>Moves the view back to the start of its content (top left).</summary>
    public void ResetPosition()
    {
        SetDragAmount(0f, 0f, false);
    }

    /// <summary>
    /// Scrolls so the clip region sits at the given fraction of the content: x from left (0) to
    /// right (1), y from top (0) to bottom (1), on the axes the movement allows.
    /// </summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        UIPanel p = panel;
        if (p == null) return;
        Bounds b = bounds;
        if (b.size.x == 0f && b.size.y == 0f) return;
        Vector4 cr = p.finalClipRegion;
        float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
        float left = b.min.x + hx, right = b.max.x - hx;
        float bottom = b.min.y + hy, top = b.max.y - hy;
        // Content smaller than the region stays at its start.
        if (right < left) right = left;
        if (bottom > top) bottom = top;
        float ox = Mathf.Lerp(left, right, x);
        float oy = Mathf.Lerp(top, bottom, y);
        Vector3 delta = new Vector3(ox - cr.x, oy - cr.y, 0f);
        if (movement == Movement.Horizontal) delta.y = 0f;
        else if (movement == Movement.Vertical) delta.x = 0f;
        MoveRelative(-delta);
    }

    /// <summary>Moves the content by the given amount in the view's space.</summary>
    void MoveRelative(Vector3 relative)
    {
        UIPanel p = panel;
        transform.localPosition += relative;
        if (p != null)
        {
            Vector2 co = p.clipOffset;
            co.x -= relative.x;
            co.y -= relative.y;
            p.clipOffset = co;
        }
    }
}
