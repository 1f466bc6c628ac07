// Stand-in for the game engine (UnityEngine): Animator, AnimatorStateInfo, RuntimeAnimatorController and StateMachineBehaviour, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // A controller holds no states here; its StateMachineBehaviours (field m_Behaviours) hear the states entered.
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal StateMachineBehaviour[] m_Behaviours = new StateMachineBehaviour[0];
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

    // Keeps its parameters (a trigger stays set: there are no transitions to use it up) and the state
    // each layer last played, whose time runs with the frame. A state lasts StateLength seconds.
    public class Animator : Behaviour
    {
        const float StateLength = 1f;

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_ApplyRootMotion;
        [NonSerialized] Dictionary<int, object> m_Params = new Dictionary<int, object>();
        [NonSerialized] Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();

        sealed class LayerState { public int Hash; public float Time, Weight; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Params.Clear(); m_Layers.Clear(); }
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
        void Set(int id, object v) { m_Params[id] = v; }

        public void SetTrigger(string name) { Set(StringToHash(name), true); }
        public void SetTrigger(int id) { Set(id, true); }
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

        public void SetLayerWeight(int layerIndex, float weight) { Layer(layerIndex).Weight = weight; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            LayerState l = Layer(layer < 0 ? 0 : layer);
            if (!float.IsNegativeInfinity(normalizedTime)) l.Time = normalizedTime * StateLength;
            else if (l.Hash != stateNameHash) l.Time = 0f;
            l.Hash = stateNameHash;
            Entered(layer < 0 ? 0 : layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState l = Layer(layerIndex);
            return new AnimatorStateInfo { m_Hash = l.Hash, m_NormalizedTime = l.Time / StateLength, m_Length = StateLength };
        }
        // No transitions run here: the next state is none.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }

        void Entered(int layer)
        {
            if (m_Controller == null) return;
            foreach (StateMachineBehaviour b in m_Controller.m_Behaviours)
                if (b != null)
                {
                    try { b.OnStateEnter(this, GetCurrentAnimatorStateInfo(layer), layer); }
                    catch (Exception ex) { EngineMessages.Report(ex); }
                }
        }

        void OnEnable()
        {
            if (m_Controller == null) return;
            foreach (StateMachineBehaviour b in m_Controller.m_Behaviours)
                if (b != null)
                {
                    try { b.OnStateMachineEnter(this, 0); }
                    catch (Exception ex) { EngineMessages.Report(ex); }
                }
            Entered(0);
        }

        internal override void Tick()
        {
            foreach (LayerState l in m_Layers.Values) l.Time += Time.deltaTime * m_Speed;
        }
    }
}
