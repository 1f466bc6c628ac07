// Stand-in for the game engine (UnityEngine): Mesh, MeshFilter and CombineInstance, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Geometry kept in memory; a mesh asset with no file is empty.
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] Color32[] m_Colors = new Color32[0];
        [SerializeField] int[] m_Triangles = new int[0];

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])m_Colors.Clone(); } set { m_Colors = (Color32[])value.Clone(); } }

        // Sends the mesh to the graphics device: there is none; the data in memory is the mesh.
        public void UploadMeshData(bool markNoLongerReadable) { }

        public Bounds bounds
        {
            get
            {
                if (m_Vertices.Length == 0) return new Bounds();
                Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
                foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
                return b;
            }
        }

        internal static Bounds WorldBounds(Bounds local, Transform t)
        {
            Vector3 mn = local.min, mx = local.max;
            Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }

        // One mesh of all the given ones, each moved by its matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>(); var uvs = new List<Vector2>(); var cols = new List<Color32>(); var tris = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int b = verts.Count;
                foreach (Vector3 v in ci.mesh.m_Vertices) verts.Add(ci.transform.MultiplyPoint3x4(v));
                uvs.AddRange(ci.mesh.m_UV.Length == ci.mesh.m_Vertices.Length ? ci.mesh.m_UV : new Vector2[ci.mesh.m_Vertices.Length]);
                cols.AddRange(ci.mesh.m_Colors.Length == ci.mesh.m_Vertices.Length ? ci.mesh.m_Colors : new Color32[ci.mesh.m_Vertices.Length]);
                foreach (int i in ci.mesh.m_Triangles) tris.Add(b + i);
            }
            m_Vertices = verts.ToArray(); m_UV = uvs.ToArray(); m_Colors = cols.ToArray(); m_Triangles = tris.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        [NonSerialized] bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        // The first use makes a copy of the shared mesh for this filter alone.
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null) { m_Mesh = (Mesh)Object.Instantiate(m_Mesh); m_Mesh.m_Name = m_Mesh.name.Replace("(Clone)", " Instance"); }
                if (m_Mesh == null) m_Mesh = new Mesh();
                m_Instanced = true;
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
