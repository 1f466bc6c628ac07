// Stand-in for the game engine (UnityEngine): Collider, Physics and LayerMask, written from the game's callers.
#pragma warning disable 0649 // fields set from prefab files by reflection
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A box (local centre m_Center, size m_Size); rays meet its world bounds.
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Vector3 m_Center, m_Size = Vector3.one;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Bounds bounds { get { return Mesh.WorldBounds(new Bounds(m_Center, m_Size), transform); } }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            // Rays meet the world-aligned box around the collider, so a rotated one hits as that
            // larger box; Unity tests the oriented shape.
            if (!m_Enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
            hitInfo = new RaycastHit { m_Collider = this, m_Distance = d, m_Point = ray.GetPoint(d) };
            return true;
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in EngineWorld.s_Objects.ToArray())
            {
                if (!go.IsLive || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_Components)
                    if (c is Collider col && col.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
            }
            return hits.ToArray();
        }
    }

    [Serializable]
    public struct LayerMask
    {
        // The engine's built-in layers; the project's own layers take the free slots as they are first named.
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        [SerializeField] int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        /// <summary>
        /// Unknown names become new layers from 8 up here; Unity gives -1 for any name not set in
        /// the project.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            lock (s_Names)
            {
                int i = s_Names.IndexOf(layerName);
                if (i >= 0 || string.IsNullOrEmpty(layerName)) return i;
                if (s_Names.Count >= 32) return -1;
                s_Names.Add(layerName);
                return s_Names.Count - 1;
            }
        }
    }
}
