// Stand-in for the game engine (UnityEngine): Camera, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    // Projects with the real orthographic/perspective maths from its transform and the screen (or its target
    // texture); it draws nothing.
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f, m_FieldOfView = 60f, m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f, m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = Color.black;
        [SerializeField] RenderTexture m_TargetTexture;
        [NonSerialized] float m_Aspect;      // set by the game; 0: from the pixel size

        Camera() { s_All.Add(this); }

        internal static void Reset() { s_All.Clear(); }
        static List<Camera> Live()
        {
            s_All.RemoveAll(c => c.m_Destroyed);
            List<Camera> l = s_All.FindAll(c => c.m_GameObject != null && c.m_Enabled && c.m_GameObject.IsLive);
            l.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
            return l;
        }

        // The first enabled camera tagged MainCamera.
        public static Camera main { get { return Live().Find(c => c.m_GameObject.tag == "MainCamera"); } }
        public static Camera[] allCameras { get { return Live().ToArray(); } }
        public static int allCamerasCount { get { return Live().Count; } }
        /// <summary>
        /// Copies only as many cameras as the array holds and returns that count, so an array that
        /// is too short quietly gets a partial list; Unity instead throws an ArgumentException when
        /// the array is smaller than allCamerasCount.
        /// </summary>
        public static int GetAllCameras(Camera[] cameras)
        {
            List<Camera> l = Live();
            int n = Math.Min(l.Count, cameras.Length);
            for (int i = 0; i < n; i++) cameras[i] = l[i];
            return n;
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        /// <summary>
        /// This is always the full screen or target-texture width, and pixelHeight the full height,
        /// because the stub has no viewport rect; Unity scales both by the camera's rect.
        /// </summary>
        public int pixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        public int pixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
            set { m_Aspect = value; }
        }

        // Draws nothing; a solid-colour camera clears its target texture.
        public void Render()
        {
            if (m_TargetTexture != null && m_ClearFlags == CameraClearFlags.SolidColor)
                Array.Fill(m_TargetTexture.m_Pixels, m_BackgroundColor);
        }

        // view space: x right, y up, z along the camera's forward
        Vector3 ToView(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromView(Vector3 view) { return transform.position + transform.rotation * view; }
        float HalfHeightAt(float z) { return m_Orthographic ? m_OrthographicSize : z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float hh = HalfHeightAt(v.z), hw = hh * aspect;
            return new Vector3((v.x / hw + 1f) * 0.5f, (v.y / hh + 1f) * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z), hw = hh * aspect;
            return FromView(new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, m_Orthographic ? transform.forward : origin - transform.position);
        }
    }
}
