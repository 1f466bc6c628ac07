// Stand-in for the NGUI UI framework's UICamera, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the user interface's events. A tap that the host loop delivers on an object reaches it
/// as OnPress(true), OnPress(false) and OnClick, with the static state (current camera, touch,
/// hovered and selected object) set as the framework sets it while an event is sent. An object
/// that is hidden, whose collider is off or whose button is disabled gets no tap, nor does one
/// whose UICamera is off.
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>One touch (or the mouse): where it is and what it is on.</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject current;
        public GameObject pressed;
    }

    static readonly List<UICamera> ms_List = new List<UICamera>();

    /// <summary>The UICamera sending the current event.</summary>
    public static UICamera current;
    /// <summary>The camera of the last event (or of the first UICamera, before any).</summary>
    public static Camera currentCamera;
    public static MouseOrTouch currentTouch;
    /// <summary>Id of the touch of the current event: 0 for a tap, -100 between events.</summary>
    public static int currentTouchID = -100;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;

    public bool allowMultiTouch = true;

    /// <summary>
    /// Routes the host loop's taps through this event system; called as cameras, panels, buttons and
    /// toggles wake, since the host's Reset clears it.
    /// </summary>
    public static void Hook()
    {
        StandIn.EngineHost.TapHandler = Tap;
    }

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    void Awake()
    {
        Hook();
        if (!ms_List.Contains(this)) ms_List.Add(this);
        if (currentCamera == null) currentCamera = cachedCamera;
    }

    void OnDestroy() { ms_List.Remove(this); }

    bool isActive { get { return enabled && gameObject.activeInHierarchy; } }

    /// <summary>The UICamera whose camera sees the layer, else (if asked) the first active one.</summary>
    internal static UICamera FindCameraFor(int layer, bool orFirst)
    {
        ms_List.RemoveAll(c => c == null);
        foreach (UICamera cam in ms_List)
        {
            Camera c = cam.cachedCamera;
            if (c != null && (c.cullingMask & (1 << layer)) != 0) return cam;
        }
        if (orFirst)
            foreach (UICamera cam in ms_List)
                if (cam.isActive) return cam;
        return null;
    }

    static void Tap(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return;
        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return;
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return;

        // A UICamera that is off (e.g. while the game blocks input) sends no events; with no
        // UICamera at all the tap is still delivered.
        UICamera cam = FindCameraFor(go.layer, true);
        if (cam != null ? !cam.isActive : ms_List.Count > 0) return;
        current = cam;
        if (cam != null && cam.cachedCamera != null) currentCamera = cam.cachedCamera;
        MouseOrTouch touch = new MouseOrTouch();
        touch.pos = currentCamera != null ? (Vector2)currentCamera.WorldToScreenPoint(go.transform.position) : Vector2.zero;
        touch.current = go;
        touch.pressed = go;
        currentTouch = touch;
        currentTouchID = 0;
        hoveredObject = go;
        try
        {
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            selectedObject = go;
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        finally
        {
            currentTouch = null;
            currentTouchID = -100;
            current = null;
        }
    }
}
