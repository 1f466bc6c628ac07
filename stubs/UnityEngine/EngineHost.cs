// Stand-in for the game engine (UnityEngine): the host loop that drives the stand-in (its own API, not the engine's).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace StandIn
{
    public static class EngineHost
    {
        enum TouchKind { Down, Move, Up }

        static readonly Queue<KeyValuePair<TouchKind, Vector2>> s_Touches = new Queue<KeyValuePair<TouchKind, Vector2>>();
        static readonly Queue<KeyCode> s_Keys = new Queue<KeyCode>();
        static readonly Queue<GameObject> s_Taps = new Queue<GameObject>();
        internal static bool s_QuitRequested;

        public static float FrameStep { get; set; } = 1f / 30f;
        public static int Frame { get { return UnityEngine.Time.s_Frame; } }
        public static Action<GameObject> TapHandler;
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        public static TextWriter Log { get; set; } = Console.Out;
        public static UnityEngine.SystemLanguage SystemLanguage { get; set; } = LanguageOf(CultureInfo.CurrentUICulture);
        public static int ScreenWidth { get; set; } = 720;
        public static int ScreenHeight { get; set; } = 1280;
        public static bool QuitRequested { get { return s_QuitRequested; } }

        public static void Reset(string resourcesDir, string dataDir)
        {
            EngineWorld.Clear();
            EngineCoroutines.Clear();
            EngineInvokes.Clear();
            UnityEngine.Time.Reset();
            Input.Reset();
            s_Touches.Clear(); s_Keys.Clear(); s_Taps.Clear();
            TapHandler = null;
            s_QuitRequested = false;
            Exceptions.Clear();
            UnityEngine.Random.Reset();
            Directory.CreateDirectory(dataDir);
            Application.s_DataPath = dataDir;
            PlayerPrefs.Reset();
            Resources.Reset(resourcesDir);
            Camera.Reset();
            RenderTexture.Reset();
        }

        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) RunFrame(); }
        public static void RunSeconds(float seconds) { Step((int)Math.Ceiling(seconds / FrameStep)); }
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame();
            }
            return done();
        }

        static void RunFrame()
        {
            InputPhase();
            EngineWorld.RunStarts();
            EngineWorld.RunMessage("Update");
            EngineInvokes.Run();
            EngineCoroutines.Resume(false);
            EngineWorld.RunTicks();
            EngineWorld.RunMessage("LateUpdate");
            EngineCoroutines.Resume(true);
            EngineWorld.RunDestroys();
            UnityEngine.Time.Advance();
        }

        static void InputPhase()
        {
            // keys: a key fed is down for one frame and comes up the next
            Input.s_KeysUp.Clear();
            Input.s_KeysUp.UnionWith(Input.s_KeysDown);
            Input.s_KeysDown.Clear();
            Input.s_KeysHeld.Clear();
            // Only one queued key is taken per frame, and it is the only held key for that one
            // frame, whereas in Unity a key stays held for as long as it is pressed.
            if (s_Keys.Count > 0) { KeyCode k = s_Keys.Dequeue(); Input.s_KeysDown.Add(k); Input.s_KeysHeld.Add(k); }

            // one finger, also seen as the left mouse button
            Touch t = Input.s_Touch;
            t.deltaTime = FrameStep;
            if (s_Touches.Count > 0)
            {
                var ev = s_Touches.Dequeue();
                t.position = ev.Value;
                t.phase = ev.Key == TouchKind.Down ? TouchPhase.Began : ev.Key == TouchKind.Move ? TouchPhase.Moved : TouchPhase.Ended;
                Input.s_Touching = true;
                Input.s_MousePosition = ev.Value;
                Input.s_MouseHeld = ev.Key != TouchKind.Up;
            }
            else if (Input.s_Touching)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) Input.s_Touching = false;
                else t.phase = TouchPhase.Stationary;
            }
            Input.s_Touch = t;

            if (s_Taps.Count > 0)
            {
                GameObject target = s_Taps.Dequeue();
                if (target == null) return;
                if (TapHandler != null)
                {
                    try { TapHandler(target); } catch (Exception ex) { EngineMessages.Report(ex); }
                }
                else
                {
                    target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
                    target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                    target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public static void Tap(GameObject target) { s_Taps.Enqueue(target); }
        public static void TouchDown(Vector2 screen) { s_Touches.Enqueue(new KeyValuePair<TouchKind, Vector2>(TouchKind.Down, screen)); }
        public static void TouchMove(Vector2 screen) { s_Touches.Enqueue(new KeyValuePair<TouchKind, Vector2>(TouchKind.Move, screen)); }
        public static void TouchUp(Vector2 screen) { s_Touches.Enqueue(new KeyValuePair<TouchKind, Vector2>(TouchKind.Up, screen)); }
        public static void Drag(Vector2 from, Vector2 to, int frames = 6)
        {
            int n = Math.Max(frames, 3);
            TouchDown(from);
            for (int i = 1; i <= n - 2; i++) TouchMove(Vector2.Lerp(from, to, i / (float)(n - 2)));
            TouchUp(to);
            Step(s_Touches.Count);
        }
        public static void Key(KeyCode key) { s_Keys.Enqueue(key); }

        public static void Pause(bool paused)
        {
            if (paused) EngineWorld.Broadcast("OnApplicationFocus", false);
            EngineWorld.Broadcast("OnApplicationPause", paused);
            if (!paused) EngineWorld.Broadcast("OnApplicationFocus", true);
        }
        public static void Quit() { EngineWorld.Broadcast("OnApplicationQuit", null); }

        public static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            foreach (GameObject go in EngineWorld.s_Objects.ToArray())
                if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
        }
        public static GameObject Find(string nameOrPath, bool includeInactive = false) { return EngineWorld.Find(nameOrPath, includeInactive); }

        // The machine's UI language as the engine names it; English when it has no name there.
        static UnityEngine.SystemLanguage LanguageOf(CultureInfo c)
        {
            string n = c.Name;
            if (n.StartsWith("zh")) return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO") ? UnityEngine.SystemLanguage.ChineseTraditional : UnityEngine.SystemLanguage.ChineseSimplified;
            while (!c.IsNeutralCulture && !Equals(c, CultureInfo.InvariantCulture)) c = c.Parent;
            string word = c.EnglishName.Split(' ', '(')[0];
            // For a language the enum has no name for, Unity's Application.systemLanguage reports
            // SystemLanguage.Unknown rather than English.
            return Enum.TryParse(word, out UnityEngine.SystemLanguage l) ? l : UnityEngine.SystemLanguage.English;
        }
    }
}
