// Stand-in for the NGUI UI framework's UILabel, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text widget. It keeps its text, font and size and works out the printed size from the text:
/// each character is half the font size wide, each line one font size high. A text that is a
/// localization key (as the game puts on its labels, e.g. "#Pause_Title") shows that key's text.
/// </summary>
public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeHeight, ResizeFreely }

    const float CharWidthFactor = 0.5f;

    static readonly List<UILabel> ms_Labels = new List<UILabel>();

    [SerializeField] string mText = "";
    [SerializeField] UIFont mFont;
    [SerializeField] int mFontSize = 16;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

    bool mShouldBeProcessed = true;
    Vector2 mPrintedSize;

    public string text
    {
        get { return Localization.Get(mText); }
        set
        {
            if (value == null) value = "";
            if (mText == value) return;
            mText = value;
            mShouldBeProcessed = true;
        }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set { if (mFont != value) { mFont = value; mShouldBeProcessed = true; } }
    }

    /// <summary>True from a change of text or font until the label has measured its text again.</summary>
    public bool shouldBeProcessed { get { return mShouldBeProcessed; } }

    public override int width
    {
        get { if (mShouldBeProcessed) ProcessText(); return mWidth; }
        set { base.width = value; }
    }

    public override int height
    {
        get { if (mShouldBeProcessed) ProcessText(); return mHeight; }
        set { base.height = value; }
    }

    /// <summary>Measures the text and, when the label resizes to fit, takes that size.</summary>
    void ProcessText()
    {
        mShouldBeProcessed = false;
        string shown = text;
        string[] lines = shown.Split('\n');
        int longest = 0;
        foreach (string line in lines) longest = Mathf.Max(longest, line.TrimEnd('\r').Length);
        mPrintedSize = new Vector2(longest * mFontSize * CharWidthFactor, shown.Length == 0 ? 0f : lines.Length * mFontSize);
        if (mOverflow == Overflow.ResizeFreely)
        {
            mWidth = Mathf.Max(2, Mathf.CeilToInt(mPrintedSize.x));
            mHeight = Mathf.Max(2, Mathf.CeilToInt(mPrintedSize.y));
        }
        else if (mOverflow == Overflow.ResizeHeight)
        {
            mHeight = Mathf.Max(2, Mathf.CeilToInt(mPrintedSize.y));
        }
    }

    /// <summary>Labels whose font (or the font it is replaced by) is the given one measure again.</summary>
    internal static void MarkAsChanged(UIFont font)
    {
        ms_Labels.RemoveAll(l => l == null);
        foreach (UILabel label in ms_Labels)
        {
            for (UIFont f = label.mFont; f != null; f = f.replacement)
            {
                if (f == font) { label.mShouldBeProcessed = true; break; }
            }
        }
    }

    protected virtual void OnEnable() { if (!ms_Labels.Contains(this)) ms_Labels.Add(this); }
    protected virtual void OnDisable() { ms_Labels.Remove(this); }

    protected virtual void LateUpdate()
    {
        if (mShouldBeProcessed) ProcessText();
    }
}
