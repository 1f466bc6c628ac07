// Stand-in for the game engine (UnityEngine): Animation, AnimationState and AnimationClip, written from the game's callers.
#pragma warning disable 0649 // fields set from prefab files by reflection
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    // A clip holds no curves here, only its length, wrap mode and events (asset fields m_Length, m_WrapMode, m_Events),
    // written in a Resources .json file as {"type": "AnimationClip", "fields": {...}}.
    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        [SerializeField] WrapMode m_WrapMode;
        [SerializeField] AnimationEvent[] m_Events = new AnimationEvent[0];

        public float length { get { return m_Length; } }
        internal WrapMode Wrap { get { return m_WrapMode; } }

        // Raises, on the animated object, the events whose time the playing passed: after from (at it too when the
        // playing just began) up to to; a looped clip's events come again each loop. Stops once playing() fails.
        internal void RaiseEvents(GameObject go, float from, float to, bool begun, bool loop, Func<bool> playing)
        {
            if (m_Events.Length == 0) return;
            if (begun) from -= 1e-4f;
            foreach (AnimationEvent e in m_Events.OrderBy(x => x.m_Time).ToArray())
            {
                bool due = loop && m_Length > 0f
                    ? Mathf.FloorToInt((to - e.m_Time) / m_Length) > Mathf.FloorToInt((from - e.m_Time) / m_Length)
                    : from < e.m_Time && e.m_Time <= to;
                if (due && playing()) EngineMessages.AnimationEvent(go, e, name);
            }
        }
    }

    // A clip's event: the function called by name on the animated object's scripts at the time (seconds) into the
    // clip, with the parameter of the type it takes.
    public sealed class AnimationEvent
    {
        [SerializeField] internal float m_Time;
        [SerializeField] internal string m_FunctionName = "";
        [SerializeField] internal string m_StringParameter = "";
        [SerializeField] internal float m_FloatParameter;
        [SerializeField] internal int m_IntParameter;
    }

    public sealed class AnimationState
    {
        internal AnimationClip m_Clip;
        internal string m_Name;
        internal bool m_Enabled;
        internal WrapMode m_WrapMode;

        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }
    }

    // Plays clips by name: each playing state's time runs with the frame, raising its clip's events, and a clip that is
    // not looped stops (and rewinds) at its end.
    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] WrapMode m_WrapMode;
        [SerializeField] bool m_PlayAutomatically = true;
        [NonSerialized] List<AnimationState> m_States;

        List<AnimationState> States
        {
            get
            {
                if (m_States == null)
                {
                    m_States = new List<AnimationState>();
                    if (m_Animation != null) Add(m_Animation, m_Animation.name);
                    foreach (AnimationClip c in m_Animations) if (c != null && this[c.name] == null) Add(c, c.name);
                }
                return m_States;
            }
        }

        AnimationState Add(AnimationClip c, string n)
        {
            States.RemoveAll(s => s.m_Name == n);
            WrapMode w = c.Wrap != WrapMode.Default ? c.Wrap : m_WrapMode;
            AnimationState st = new AnimationState { m_Clip = c, m_Name = n, m_WrapMode = w };
            States.Add(st);
            return st;
        }

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public AnimationState this[string name] { get { return States.Find(s => s.m_Name == name); } }
        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName) { if (clip != null) Add(clip, newName); }

        public bool isPlaying { get { return States.Exists(s => s.m_Enabled); } }

        public bool Play() { return m_Animation != null && Play(m_Animation.name); }
        public bool Play(string animation)
        {
            AnimationState st = this[animation];
            if (st == null || !isActiveAndEnabled) return false;
            foreach (AnimationState s in States) if (s != st) { s.m_Enabled = false; s.time = 0f; }
            st.m_Enabled = true;
            return true;
        }

        public void Stop() { foreach (AnimationState s in States) { s.m_Enabled = false; s.time = 0f; } }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }

        // Applies the states' poses at their current times; clips carry no curves here, so there is no pose to set.
        public void Sample() { }

        void OnEnable() { if (m_PlayAutomatically) Play(); }

        internal override void Tick()
        {
            foreach (AnimationState s in States.ToArray())
            {
                if (!s.m_Enabled) continue;
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                if (s.speed > 0f) s.m_Clip.RaiseEvents(gameObject, from, s.time, from == 0f, s.m_WrapMode == WrapMode.Loop, () => s.m_Enabled && isActiveAndEnabled);
                bool ended = s.speed >= 0f ? s.time >= s.length : s.time <= 0f;
                if (!ended) continue;
                if (s.m_WrapMode == WrapMode.Loop || s.m_WrapMode == WrapMode.PingPong) { if (s.length > 0f) s.time = ((s.time % s.length) + s.length) % s.length; }
                else if (s.m_WrapMode != WrapMode.ClampForever) { s.m_Enabled = false; s.time = 0f; }
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] internal float m_Time, m_Value, m_InTangent, m_OutTangent;

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    // Written in a prefab as {"keys": [{"time": 0, "value": 0, "m_InTangent": 0, "m_OutTangent": 1}, ...]}.
    [Serializable]
    public sealed class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        // Hermite between the keys around t, clamped to the end keys outside them.
        public float Evaluate(float t)
        {
            Keyframe[] k = m_Curve;
            if (k.Length == 0) return 0f;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < t) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.m_OutTangent) || float.IsInfinity(b.m_InTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.m_OutTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.m_InTangent;
        }
    }
}
