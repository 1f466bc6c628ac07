// Stand-in for the NGUI UI framework's UIWidget, written from the game's callers.
using UnityEngine;

/// <summary>
/// A rectangle of the user interface: size, pivot, depth and colour; drawing is not done here.
/// </summary>
public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); } }
    public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    /// <summary>The panel that holds this widget: the nearest one up the hierarchy.</summary>
    public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

    /// <summary>Where the pivot sits inside the rectangle: 0..1 from the left and from the bottom.</summary>
    Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
    Vector3[] localCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * width, y0 = -po.y * height;
            float x1 = x0 + width, y1 = y0 + height;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    /// <summary>The same corners in world space.</summary>
    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            Transform t = transform;
            for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
            return c;
        }
    }

    /// <summary>Bounds of the rectangle in the space of the given transform.</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] c = worldCorners;
        Vector3 p = relativeParent != null ? relativeParent.InverseTransformPoint(c[0]) : c[0];
        Bounds b = new Bounds(p, Vector3.zero);
        for (int i = 1; i < 4; ++i)
            b.Encapsulate(relativeParent != null ? relativeParent.InverseTransformPoint(c[i]) : c[i]);
        return b;
    }
}
