// Stand-in for the game engine (UnityEngine): Rect, written from the game's callers.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float m_X, m_Y, m_W, m_H;

        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }

        public float x { get { return m_X; } set { m_X = value; } }
        public float y { get { return m_Y; } set { m_Y = value; } }
        public float width { get { return m_W; } set { m_W = value; } }
        public float height { get { return m_H; } set { m_H = value; } }
        /// <summary>
        /// For negative width these give the lesser and greater edge; Unity gives x and x + width
        /// (x 10, width -4: here 6 and 10).
        /// </summary>
        public float xMin { get { return Mathf.Min(m_X, m_X + m_W); } set { float xm = xMax; m_X = value; m_W = xm - m_X; } }
        public float yMin { get { return Mathf.Min(m_Y, m_Y + m_H); } set { float ym = yMax; m_Y = value; m_H = ym - m_Y; } }
        public float xMax { get { return Mathf.Max(m_X, m_X + m_W); } set { m_W = value - m_X; } }
        public float yMax { get { return Mathf.Max(m_Y, m_Y + m_H); } set { m_H = value - m_Y; } }

        public bool Equals(Rect o) { return m_X.Equals(o.m_X) && m_Y.Equals(o.m_Y) && m_W.Equals(o.m_W) && m_H.Equals(o.m_H); }
        public override bool Equals(object o) { return o is Rect r && Equals(r); }
        public override int GetHashCode() { return HashCode.Combine(m_X, m_Y, m_W, m_H); }
        public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_X, m_Y, m_W, m_H); }
    }
}
