// Stand-in for the game engine (UnityEngine): the scene and the component lifecycle, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineWorld
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();   // every scene object
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        internal static void Clear()
        {
            // As the engine unloads a scene: its objects get OnDisable and OnDestroy first.
            foreach (GameObject go in s_Objects.ToArray())
                if (go.transform.m_Parent == null) DestroyTree(go, false);
            foreach (GameObject go in s_Objects) MarkDestroyed(go);
            s_Objects.Clear(); s_PendingStart.Clear(); s_PendingDestroy.Clear();
        }
        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
        }

        // ---- coming alive / going to sleep ----

        // Awake then OnEnable, component by component, for the active part of the tree.
        internal static void Activate(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (Component c in go.m_Components.ToArray()) Wake(c);
            foreach (Transform ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) Activate(ch.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.m_Destroyed || !c.m_GameObject.IsLive) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                EngineMessages.Call(c, "Awake");
                if (c.m_Destroyed || !c.m_GameObject.IsLive) return;
            }
            if (c.IsEnabled && !c.m_EnabledCalled)
            {
                c.m_EnabledCalled = true;
                EngineMessages.Call(c, "OnEnable");
                if (!c.m_Started && IndexOfRef(s_PendingStart, c) < 0) s_PendingStart.Add(c);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray()) Sleep(c);
            EngineCoroutines.StopOwnedBy(go);
            foreach (Transform ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) Deactivate(ch.gameObject);
        }

        static void Sleep(Component c)
        {
            if (!c.m_EnabledCalled) return;
            c.m_EnabledCalled = false;
            EngineMessages.Call(c, "OnDisable");
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_Enabled == value) return;
            b.m_Enabled = value;
            if (b.m_GameObject == null || !b.m_GameObject.IsLive) return;
            if (value) Wake(b); else Sleep(b);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (go.IsLive) Wake(c);
            return c;
        }

        // ---- per frame ----

        internal static void RunStarts()
        {
            Component[] list = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            foreach (Component c in list)
            {
                if (c.m_Destroyed || c.m_Started || !c.m_EnabledCalled || !c.m_GameObject.IsLive) continue;
                c.m_Started = true;
                EngineMessages.Call(c, "Start");
            }
        }

        internal static void RunMessage(string message)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c.m_Started && c.m_EnabledCalled && !c.m_Destroyed && go.IsLive) EngineMessages.Call(c, message);
            }
        }

        internal static void RunTicks()
        {
            foreach (GameObject go in s_Objects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (!(c is MonoBehaviour) && c.IsEnabled && !c.m_Destroyed && go.IsLive) c.Tick();
        }

        // To every switched-on component of the scene's active objects.
        internal static void Broadcast(string message, object arg)
        {
            foreach (GameObject go in s_Objects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c.m_EnabledCalled && !c.m_Destroyed) EngineMessages.Call(c, message, arg, arg != null);
        }

        // ---- destroying ----

        // Loaded assets (prefabs and their parts, Resources objects) are kept, as the engine keeps them.
        static bool IsAsset(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if (obj.m_Persistent || (go != null && go.m_IsAsset)) { Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name); return true; }
            return false;
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (Object.IsNull(obj) || IsAsset(obj)) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void RunDestroys()
        {
            for (int i = 0; i < s_PendingDestroy.Count; i++)
            {
                if (s_PendingDestroy[i].Value > Time.time) continue;
                Object o = s_PendingDestroy[i].Key;
                s_PendingDestroy.RemoveAt(i--);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj) || IsAsset(obj)) return;
            if (obj is GameObject go) DestroyTree(go, true);
            else if (obj is Transform t) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + t.name);
            else if (obj is Component c)
            {
                Sleep(c);
                if (c.m_Awoken) EngineMessages.Call(c, "OnDestroy");
                c.m_Destroyed = true;
                RemoveRef(c.m_GameObject.m_Components, c);
                EngineCoroutines.StopOwnedBy(c);
                EngineInvokes.Cancel(c as MonoBehaviour, null);
            }
            else
            {
                if (obj is ScriptableObject so)
                {
                    EngineMessages.Call(so, "OnDisable");
                    EngineMessages.Call(so, "OnDestroy");
                }
                obj.m_Destroyed = true;
            }
        }

        static void DestroyTree(GameObject go, bool detach)
        {
            if (go.m_Destroyed) return;
            if (go.IsLive) Deactivate(go);
            foreach (Component c in go.m_Components.ToArray())
                if (c.m_Awoken && !c.m_Destroyed) EngineMessages.Call(c, "OnDestroy");
            foreach (Transform ch in go.transform.m_Children.ToArray()) DestroyTree(ch.gameObject, false);
            Transform t = go.transform;
            if (detach && t.m_Parent != null) RemoveRef(t.m_Parent.m_Children, t);
            RemoveRef(s_Objects, go);
            MarkDestroyed(go);
            foreach (Component c in go.m_Components)
            {
                EngineCoroutines.StopOwnedBy(c);
                EngineInvokes.Cancel(c as MonoBehaviour, null);
            }
        }

        // Lists of engine objects are searched by reference: destroyed objects all equal null.
        internal static int IndexOfRef<T>(List<T> l, T item) where T : class
        {
            for (int i = 0; i < l.Count; i++) if (ReferenceEquals(l[i], item)) return i;
            return -1;
        }
        internal static bool RemoveRef<T>(List<T> l, T item) where T : class
        {
            int i = IndexOfRef(l, item);
            if (i >= 0) l.RemoveAt(i);
            return i >= 0;
        }

        // ---- looking things up ----

        internal static GameObject Find(string path, bool includeInactive)
        {
            if (path.Contains("/"))
            {
                string p = path.TrimStart('/');
                int k = p.IndexOf('/');
                string first = k < 0 ? p : p.Substring(0, k), rest = k < 0 ? "" : p.Substring(k + 1);
                foreach (GameObject go in s_Objects)
                {
                    if (go.m_Destroyed || go.name != first || (path.StartsWith("/") && go.transform.m_Parent != null)) continue;
                    Transform t = rest.Length > 0 ? go.transform.Find(rest) : go.transform;
                    if (t != null && (includeInactive || t.gameObject.activeInHierarchy)) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in s_Objects)
                if (!go.m_Destroyed && go.name == path && (includeInactive || go.activeInHierarchy)) return go;
            return null;
        }
    }
}
