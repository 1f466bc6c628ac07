// Stand-in for the game engine (UnityEngine): GameObject, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;          // a loaded prefab: outside the scene, gets no messages
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            m_Name = name;
            m_IsAsset = asset;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            if (!asset) EngineWorld.s_Objects.Add(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is kept as the tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, which refuses a layer outside 0 to 31
        /// and logs an error.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy); }
        }
        // In the scene and active: its components get messages.
        internal bool IsLive { get { return !m_IsAsset && !m_Destroyed && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            bool was = IsLive;
            m_ActiveSelf = value;
            bool now = IsLive;
            if (!was && now) EngineWorld.Activate(this);
            else if (was && !now) EngineWorld.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)EngineWorld.AddComponent(this, typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false)); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform ch in transform.m_Children)
            {
                c = ch.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return Cast<T>(Collect(typeof(T), true, false)); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), true, includeInactive)); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
                if (t.gameObject.activeInHierarchy)
                {
                    Component c = t.gameObject.GetComponent(typeof(T));
                    if (c != null) return (T)(object)c;
                }
            return default(T);
        }

        internal List<Component> Collect(Type type, bool children, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(type, children, includeInactive, list);
            return list;
        }
        void Collect(Type type, bool children, bool includeInactive, List<Component> list)
        {
            if (children && !includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) list.Add(c);
            if (children) foreach (Transform ch in transform.m_Children) ch.gameObject.Collect(type, true, includeInactive, list);
        }
        static T[] Cast<T>(List<Component> l) { T[] a = new T[l.Count]; for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i]; return a; }

        public void SendMessage(string methodName) { EngineMessages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { EngineMessages.Send(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { EngineMessages.Send(this, methodName, value, true, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { EngineMessages.Upwards(this, methodName, null, false, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { EngineMessages.Upwards(this, methodName, value, true, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { EngineMessages.Broadcast(this, methodName, null, false, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { EngineMessages.Broadcast(this, methodName, value, true, options); }

        // Active objects only, by name or by path ("a/b", "/root/b").
        public static GameObject Find(string name) { return EngineWorld.Find(name, false); }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
