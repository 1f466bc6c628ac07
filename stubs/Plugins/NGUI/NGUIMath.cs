// Stand-in for the NGUI UI framework's NGUIMath, written from the game's callers.
using UnityEngine;

/// <summary>Geometry of widgets.</summary>
public static class NGUIMath
{
    /// <summary>
    /// Bounds of every widget under content (inactive ones too, if asked) in relativeTo's space;
    /// zero-size bounds at the origin when there are none.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
        UIWidget[] widgets = content.gameObject.GetComponentsInChildren<UIWidget>(considerInactive);
        bool any = false;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!considerInactive && !w.enabled) continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 v = relativeTo.InverseTransformPoint(corner);
                if (!any) { b = new Bounds(v, Vector3.zero); any = true; }
                else b.Encapsulate(v);
            }
        }
        return b;
    }
}
