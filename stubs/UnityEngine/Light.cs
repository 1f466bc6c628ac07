// Stand-in for the game engine (UnityEngine): Light and RenderSettings, written from the game's callers.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }
}
