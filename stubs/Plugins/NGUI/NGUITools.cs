// Stand-in for the NGUI UI framework's NGUITools, written from the game's callers.
using UnityEngine;

/// <summary>Helpers for building and switching the user interface's object trees.</summary>
public static class NGUITools
{
    /// <summary>
    /// Instantiates a prefab under a parent: same name as the prefab, zero local position and
    /// rotation, unit scale, the parent's layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        go.name = prefab.name;
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>
    /// Shows or hides an object. In compatibility mode, showing an object whose children are all
    /// hidden shows the whole tree below it too.
    /// </summary>
    public static void SetActive(GameObject go, bool state, bool compatibilityMode = true)
    {
        if (go == null) return;
        if (state && compatibilityMode && !AnyChildActive(go.transform)) ActivateTree(go.transform);
        go.SetActive(state);
    }

    static bool AnyChildActive(Transform t)
    {
        for (int i = 0; i < t.childCount; ++i)
            if (t.GetChild(i).gameObject.activeSelf) return true;
        return t.childCount == 0;
    }

    static void ActivateTree(Transform t)
    {
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            ActivateTree(child);
            child.gameObject.SetActive(true);
        }
    }

    /// <summary>Puts an object and everything below it on a layer.</summary>
    public static void SetLayer(GameObject go, int layer)
    {
        if (go == null) return;
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    /// <summary>The object's component of that type, added when it has none.</summary>
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }

    /// <summary>The component on the object or the nearest of its parents, or null.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// <summary>The camera that draws a layer: a UI camera first, then any enabled camera.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        UICamera uiCam = UICamera.FindCameraFor(layer, false);
        if (uiCam != null && uiCam.cachedCamera != null) return uiCam.cachedCamera;
        int mask = 1 << layer;
        foreach (Camera cam in Camera.allCameras)
            if ((cam.cullingMask & mask) != 0) return cam;
        return null;
    }
}
