// Stand-in for the NGUI UI framework's UIInput, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text field: it keeps its value, shows it (or the default text while empty) on its label and
/// runs onChange when the value changes.
/// </summary>
public class UIInput : MonoBehaviour
{
    /// <summary>The input whose onChange delegates are running.</summary>
    public static UIInput current;

    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            UIInput prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = prev; }
        }
    }

    /// <summary>Text shown on the label while the value is empty.</summary>
    public string defaultText
    {
        get { return mDefaultText; }
        set { mDefaultText = value ?? ""; UpdateLabel(); }
    }

    protected virtual void Start()
    {
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
    }
}
