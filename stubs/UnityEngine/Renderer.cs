// Stand-in for the game engine (UnityEngine): Renderer, MeshRenderer and Canvas, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Keeps what it is given; nothing is drawn.
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [NonSerialized] bool m_Instanced;     // material has been copied for this renderer
        [NonSerialized] MaterialPropertyBlock m_Block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; m_Instanced = false; }
        }

        // The first use makes copies of the shared materials for this renderer alone.
        public Material material
        {
            get { return materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { m_Name = m_Materials[i].name + " (Instance)" };
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); m_Instanced = true; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.m_Values) m_Block.m_Values[kv.Key] = kv.Value;
        }

        // EngineWorld box of the mesh beside it (MeshFilter), or a point at the transform.
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Mesh.WorldBounds(mesh.bounds, transform);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>
    /// Only overrideSorting and the sorting layer name are kept here; Unity's Canvas also has
    /// sortingOrder, a render mode and scaling, and draws its UI.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] string m_SortingLayerName = "Default";

        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
    }
}
