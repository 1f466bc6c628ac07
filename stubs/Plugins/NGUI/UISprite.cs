// Stand-in for the NGUI UI framework's UISprite, written from the game's callers.
using UnityEngine;

/// <summary>A widget that shows one named sprite; it keeps the name, drawing nothing.</summary>
public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
