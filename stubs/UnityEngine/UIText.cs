// Stand-in for the game engine (UnityEngine.UI): Text, written from the game's callers.
namespace UnityEngine.UI
{
    // Keeps its text; nothing is drawn.
    public class Text : MonoBehaviour
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
