// Stand-in for the game engine (UnityEngine): Instantiate's copy of objects, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class EngineCloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> place)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                Object c = (Object)EngineSerial.NewInstance(original.GetType());
                map[original] = c;
                CopyFields(original, c, map);
                c.m_Name = original.name + "(Clone)";
                if (c is ScriptableObject so) so.Created();
                return c;
            }

            GameObject go = CloneTree(srcGo, map);
            go.m_Name = srcGo.name + "(Clone)";
            Transform t = go.transform, st = srcGo.transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (place != null) { t.position = place.Item1; t.rotation = place.Item2; }
            else if (parent != null && worldPositionStays) { t.position = st.position; t.rotation = st.rotation; }
            if (parent == null || !parent.gameObject.m_IsAsset) EnterScene(go);
            EngineWorld.Activate(go);
            return map[original];
        }

        // A copy of a whole tree with its components' fields, outside the scene (a prefab part until it enters it).
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = Copy(src, map);
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            return go;
        }

        static GameObject Copy(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, true) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
            map[src] = go;
            Transform t = go.transform, st = src.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component sc = src.m_Components[i];
                Component c = (Component)EngineSerial.NewInstance(sc.GetType());
                c.m_GameObject = go;
                if (c is Behaviour b) b.m_Enabled = ((Behaviour)sc).m_Enabled;
                go.m_Components.Add(c);
                map[sc] = c;
            }
            foreach (Transform ch in st.m_Children)
            {
                Transform ct = Copy(ch.gameObject, map).transform;
                ct.m_Parent = t;
                t.m_Children.Add(ct);
            }
            return go;
        }

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in EngineSerial.Fields(src.GetType())) f.SetValue(dst, EngineSerial.Copy(f.GetValue(src), f.FieldType, map, 0));
        }

        static void EnterScene(GameObject go)
        {
            go.m_IsAsset = false;
            EngineWorld.s_Objects.Add(go);
            foreach (Transform ch in go.transform.m_Children) EnterScene(ch.gameObject);
        }
    }
}
