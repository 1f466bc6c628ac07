// Stand-in for the game engine (UnityEngine): Input, Touch, TouchPhase and KeyCode, written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    // The state of the current frame, set by the host loop's input phase from what StandIn.EngineHost was fed.
    public static class Input
    {
        internal static bool s_Touching;           // the finger is on the screen this frame
        internal static Touch s_Touch;
        internal static Vector3 s_MousePosition;
        internal static bool s_MouseHeld;
        internal static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>(), s_KeysUp = new HashSet<KeyCode>();

        internal static void Reset()
        {
            s_Touching = s_MouseHeld = false;
            s_Touch = new Touch();
            s_MousePosition = Vector3.zero;
            s_KeysHeld.Clear(); s_KeysDown.Clear(); s_KeysUp.Clear();
        }

        public static int touchCount { get { return s_Touching ? 1 : 0; } }
        public static Touch GetTouch(int index)
        {
            if (index != 0 || !s_Touching) throw new System.ArgumentException("Index out of bounds.");
            return s_Touch;
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_MouseHeld; }

        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        // No axes are fed by the host (no wheel, no stick): every axis rests at 0.
        public static float GetAxisRaw(string axisName) { return 0f; }
    }
}
