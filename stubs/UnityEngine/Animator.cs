// Stand-in for the game engine (UnityEngine): Animator, AnimatorStateInfo, RuntimeAnimatorController and StateMachineBehaviour, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    // A controller file (Resources .json, {"type": "RuntimeAnimatorController", "fields": {...}}) holds its layers: each a
    // list of states (the first is where the layer starts) with their clip, speed and transitions, and the transitions
    // taken from any state. Its StateMachineBehaviours (field m_Behaviours) hear the states entered.
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal StateMachineBehaviour[] m_Behaviours = new StateMachineBehaviour[0];
        [SerializeField] internal AnimatorLayerData[] m_Layers = new AnimatorLayerData[0];
    }

    internal sealed class AnimatorLayerData
    {
        internal AnimatorStateData[] m_States = new AnimatorStateData[0];
        internal AnimatorTransitionData[] m_AnyStateTransitions = new AnimatorTransitionData[0];
    }

    // A state without a clip lasts one second.
    internal sealed class AnimatorStateData
    {
        internal string m_Name = "";
        internal AnimationClip m_Motion;
        internal float m_Speed = 1f;
        internal AnimatorTransitionData[] m_Transitions = new AnimatorTransitionData[0];

        internal float Length { get { return m_Motion != null && m_Motion.length > 0f ? m_Motion.length : 1f; } }
        internal bool Loop { get { return m_Motion != null && m_Motion.Wrap == WrapMode.Loop; } }
    }

    // Taken when its conditions hold and, with an exit time, once the state's normalized time reached it.
    internal sealed class AnimatorTransitionData
    {
        internal string m_Destination = "";
        internal bool m_HasExitTime;
        internal float m_ExitTime = 1f;
        internal AnimatorConditionData[] m_Conditions = new AnimatorConditionData[0];
    }

    internal enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

    internal sealed class AnimatorConditionData
    {
        internal string m_Parameter = "";
        internal AnimatorConditionMode m_Mode = AnimatorConditionMode.If;
        internal float m_Threshold;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime, m_Length;

        public int nameHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    // Keeps its parameters and, with a controller, runs each layer's state machine: the state's time runs with the
    // frame, its clip's events are raised on this object as their time passes, and a transition whose conditions hold
    // moves to the next state at once (using up the triggers it tested). Disabled, it holds where it is.
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_ApplyRootMotion;
        [NonSerialized] Dictionary<int, object> m_Params = new Dictionary<int, object>();
        [NonSerialized] HashSet<int> m_Triggers = new HashSet<int>();
        [NonSerialized] Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        [NonSerialized] bool m_Begun;

        // Time in seconds; Fresh until the first frame of a state entered has run (its events at time 0 are due).
        sealed class LayerState { public int Hash; public float Time, Weight; public AnimatorStateData State; public bool Fresh; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Params.Clear(); m_Triggers.Clear(); m_Layers.Clear(); m_Begun = false; }
        }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }

        // CRC-32 of the name, as state and parameter ids.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        // parameters by id; a name's id is StringToHash(name)
        T Get<T>(int id) { return m_Params.TryGetValue(id, out object v) && v is T t ? t : default(T); }
        /// <summary>
        /// Any id is stored here, and one never set reads as the default; Unity warns when the
        /// parameter does not exist in the controller.
        /// </summary>
        void Set(int id, object v) { m_Params[id] = v; }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { Set(id, true); m_Triggers.Add(id); }
        public void SetBool(string name, bool value) { Set(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Set(id, value); }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { Set(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Set(id, value); }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetFloat(string name, float value) { Set(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Set(id, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }

        LayerState Layer(int layer)
        {
            if (!m_Layers.TryGetValue(layer, out LayerState l)) m_Layers[layer] = l = new LayerState { Weight = layer == 0 ? 1f : 0f };
            return l;
        }

        AnimatorLayerData LayerData(int layer)
        {
            return m_Controller != null && layer < m_Controller.m_Layers.Length ? m_Controller.m_Layers[layer] : null;
        }

        /// <summary>
        /// The weight is only kept here and nothing reads it; in Unity it sets how much the layer
        /// counts in the blended pose.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) { Layer(layerIndex).Weight = weight; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Begin();
            // Layer -1 always means layer 0 here; Unity instead plays the first layer that has the
            // state.
            layer = layer < 0 ? 0 : layer;
            LayerState l = Layer(layer);
            AnimatorLayerData data = LayerData(layer);
            AnimatorStateData st = data?.m_States.FirstOrDefault(s => StringToHash(s.m_Name) == stateNameHash);
            if (!float.IsNegativeInfinity(normalizedTime)) l.Time = normalizedTime * (st != null ? st.Length : 1f);
            else if (l.Hash != stateNameHash) l.Time = 0f;
            l.Hash = stateNameHash;
            // A hash with no matching state still becomes the current one here, with a null state;
            // Unity logs a warning and keeps the current state.
            l.State = st;
            l.Fresh = l.Time == 0f;
            Entered(layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Begin();
            LayerState l = Layer(layerIndex);
            float length = l.State != null ? l.State.Length : 1f;
            return new AnimatorStateInfo { m_Hash = l.Hash, m_NormalizedTime = l.Time / length, m_Length = length };
        }
        // Transitions are taken at once here: the next state is none.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        /// <summary>
        /// Always false in this stub, unlike Unity, where it is true while a transition with a
        /// duration is blending.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }

        // With a controller, each of its layers starts in its first state, once.
        void Begin()
        {
            if (m_Begun || m_Controller == null) return;
            m_Begun = true;
            foreach (StateMachineBehaviour b in m_Controller.m_Behaviours)
                if (b != null)
                {
                    // Every behaviour hears this once, with path hash 0, when the controller
                    // starts; Unity calls it when a sub-state machine is entered.
                    try { b.OnStateMachineEnter(this, 0); }
                    catch (Exception ex) { EngineMessages.Report(ex); }
                }
            for (int i = 0; i < m_Controller.m_Layers.Length; i++)
                if (m_Controller.m_Layers[i].m_States.Length > 0) Enter(i, m_Controller.m_Layers[i].m_States[0]);
        }

        void Enter(int layer, AnimatorStateData st)
        {
            LayerState l = Layer(layer);
            l.State = st;
            l.Hash = StringToHash(st.m_Name);
            l.Time = 0f;
            l.Fresh = true;
            Entered(layer);
        }

        void Entered(int layer)
        {
            if (m_Controller == null) return;
            // All the controller's behaviours hear every state entered here; Unity calls only
            // those attached to the entered state or a state machine holding it.
            foreach (StateMachineBehaviour b in m_Controller.m_Behaviours)
                if (b != null)
                {
                    try { b.OnStateEnter(this, GetCurrentAnimatorStateInfo(layer), layer); }
                    catch (Exception ex) { EngineMessages.Report(ex); }
                }
        }

        void OnEnable() { Begin(); }

        internal override void Tick()
        {
            Begin();
            if (m_Layers.Count == 0) return;
            foreach (KeyValuePair<int, LayerState> kv in m_Layers.ToArray())
            {
                LayerState l = kv.Value;
                AnimatorStateData st = l.State;
                float from = l.Time;
                l.Time += Time.deltaTime * m_Speed * (st != null ? st.m_Speed : 1f);
                if (st == null) continue;
                if (st.m_Motion != null)
                    st.m_Motion.RaiseEvents(gameObject, from, l.Time, l.Fresh, st.Loop, () => l.State == st && isActiveAndEnabled && !m_Destroyed);
                l.Fresh = false;
                if (l.State == st && isActiveAndEnabled) Transit(kv.Key, l);
            }
        }

        // The first transition ready, from any state, then from the state itself.
        void Transit(int layer, LayerState l)
        {
            AnimatorLayerData data = LayerData(layer);
            if (data == null) return;
            // Any-state transitions to the current state are always skipped here; Unity takes them
            // unless their Can Transition To Self option is off.
            foreach (AnimatorTransitionData t in data.m_AnyStateTransitions.Where(t => t.m_Destination != l.State.m_Name).Concat(l.State.m_Transitions))
            {
                if ((!t.m_HasExitTime && t.m_Conditions.Length == 0) || (t.m_HasExitTime && l.Time / l.State.Length < t.m_ExitTime)) continue;
                if (!t.m_Conditions.All(Holds)) continue;
                AnimatorStateData next = data.m_States.FirstOrDefault(s => s.m_Name == t.m_Destination);
                if (next == null) { Debug.LogError("Animator: no state '" + t.m_Destination + "' in " + m_Controller.name); continue; }
                foreach (AnimatorConditionData c in t.m_Conditions)
                {
                    int id = StringToHash(c.m_Parameter);
                    if (m_Triggers.Remove(id)) Set(id, false);
                }
                Enter(layer, next);
                return;
            }
        }

        bool Holds(AnimatorConditionData c)
        {
            m_Params.TryGetValue(StringToHash(c.m_Parameter), out object v);
            float f = v is bool b ? (b ? 1f : 0f) : v is int i ? i : v is float x ? x : 0f;
            switch (c.m_Mode)
            {
                case AnimatorConditionMode.If: return f != 0f;
                case AnimatorConditionMode.IfNot: return f == 0f;
                case AnimatorConditionMode.Greater: return f > c.m_Threshold;
                case AnimatorConditionMode.Less: return f < c.m_Threshold;
                case AnimatorConditionMode.Equals: return f == c.m_Threshold;
                default: return f != c.m_Threshold;
            }
        }
    }
}
