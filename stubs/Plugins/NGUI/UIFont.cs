// Stand-in for the NGUI UI framework's UIFont, written from the game's callers.
using UnityEngine;

/// <summary>
/// A font object that labels point at. When it has a replacement, labels using it print with the
/// replacement instead; setting one makes those labels measure their text again.
/// </summary>
public class UIFont : MonoBehaviour
{
    [SerializeField] UIFont mReplacement;

    public UIFont replacement
    {
        get { return mReplacement; }
        set
        {
            UIFont rep = value;
            if (rep == this) rep = null;
            // A replacement that leads back to this font would loop; it is refused.
            for (UIFont f = rep; f != null; f = f.mReplacement)
            {
                if (f == this) { Debug.LogWarning("UIFont: " + name + " cannot be replaced by a font that uses it"); return; }
            }
            if (mReplacement == rep) return;
            mReplacement = rep;
            UILabel.MarkAsChanged(this);
        }
    }
}
