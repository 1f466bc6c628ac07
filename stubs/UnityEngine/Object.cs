// Stand-in for the game engine (UnityEngine): Object, written from the game's callers.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;

        [NonSerialized] internal string m_Name = "";
        [NonSerialized] internal int m_InstanceId = --s_NextId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_Persistent;      // an asset loaded by Resources

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public int GetInstanceID() { return m_InstanceId; }

        // A destroyed object compares equal to null, as in the engine.
        internal static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
        public override int GetHashCode() { return m_InstanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { EngineWorld.Destroy(obj, 0f); }

        // There is one scene and it is never unloaded; the engine only accepts root objects here.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && go.transform.parent != null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)EngineCloner.Instantiate(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)EngineCloner.Instantiate(original, parent, false, null); }
    }
}
