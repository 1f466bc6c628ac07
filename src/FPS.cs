/*
 * Shows a draggable on-screen GUI window with frame rate and device stats. Update counts frames
 * and unscaled time each frame. DisplayUpdate, scheduled from Start every frequency seconds, turns
 * those totals into an average, formats the text, picks a color and resets the counters. OnGUI
 * draws the window on each GUI pass using the latest text and color.
 */
using UnityEngine;

/**
 * Simple FPS counter
 */
[AddComponentMenu("Utilities/FPS")]
public class FPS : MonoBehaviour
{
    public float frequency = 0.5f;
    private string sFPS = string.Empty;
    public Rect startRect = new Rect(10, 10, 200, 95);

    public bool updateColor = true; // Uses the Color instead of white
    public bool allowDrag = true; // Allow the window to be dragged by the mouse

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private Color color = Color.white; // The color of the GUI, depending of the FPS ( R < 10, Y < 30, G >= 30 )
    private GUIStyle style;
    
    void Start()
    {
        // frequency is read only here, so changing it after Start has no effect on the interval.
        InvokeRepeating("DisplayUpdate", 0f, frequency);
    }

    private void Update()
    {
        // Unscaled time keeps the reading independent of Time.timeScale.
        accum += Time.unscaledDeltaTime;
        ++frames;
    }

    void DisplayUpdate()
    {
        // Example: 30 frames over 0.5 s gives 60 FPS. The "single" value uses only the last
        // frame's delta.
        float fps = frames / accum;
        sFPS = string.Format("{0:f1} FPS (frequency)\n{1:f1} FPS (running)\n{2:f1} FPS (single)\n{3}x{4}@{5} dpi ({6})\n{7}MB ({8})\n{9}",
            fps,
            (1f / zApplication.AverageFrameTime), 
            (1f / Time.unscaledDeltaTime), 
            UnityEngine.Screen.width, 
            UnityEngine.Screen.height, 
            UnityEngine.Screen.dpi, 
            zApplication.IsHalfResScreen ? "Half" : "Full",
            UnityEngine.SystemInfo.systemMemorySize,
            zApplication.isLowMemoryDevice ? "Low Memory" : "High Memory",
            zApplication.IsLowPerformance ? "Low Performance" : "High Performance");

        // A reading of 30 or more is green, above 10 up to 30 is yellow, and 10 or below is red,
        // so exactly 10 shows red.
        color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.yellow : Color.red);
        accum = 0.0f;
        frames = 0;
    }

    void OnGUI()
    {
        if (style == null)
        {
            // GUI.skin is only usable inside OnGUI, so the style is built here on first use
            // instead of in Start.
            style = new GUIStyle(GUI.skin.label);
            style.normal.textColor = Color.white;
            style.alignment = TextAnchor.MiddleCenter;
        }

        GUI.color = updateColor ? color : Color.white;
        // Storing the returned rect keeps the position the user dragged the window to.
        startRect = GUI.Window(0, startRect, DoMyWindow, "");
    }

    void DoMyWindow(int windowID)
    {
        GUI.Label(new Rect(0, 0, startRect.width, startRect.height), sFPS, style);
        // A full-screen drag rect, clipped to the window, makes the whole window a drag handle.
        if (allowDrag) GUI.DragWindow(new Rect(0, 0, Screen.width, Screen.height));
    }
}
