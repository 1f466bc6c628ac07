// Stand-in for the NGUI UI framework's UIToggle, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A checkbox or, with a group number other than 0, one option of a group of which one at a time
/// is on. A click flips it; every change runs onChange. Its check mark (activeSprite) is shown
/// while it is on, fading in and out unless instantTween is set.
/// </summary>
public class UIToggle : MonoBehaviour
{
    const float FadeSeconds = 0.15f;

    static readonly List<UIToggle> ms_List = new List<UIToggle>();

    /// <summary>The toggle whose onChange delegates are running.</summary>
    public static UIToggle current;

    public int group = 0;
    public UIWidget activeSprite;
    public bool startsActive = false;
    public bool instantTween = false;
    public bool optionCanBeNone = false;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted = false;

    /// <summary>
    /// On or off. Before Start a value only sets the starting state; in a group, an option that
    /// is on cannot be turned off directly (unless optionCanBeNone), only by another turning on.
    /// </summary>
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value || optionCanBeNone) Set(value);
        }
    }

    protected virtual void Awake()
    {
        UICamera.Hook();
    }

    protected virtual void OnEnable() { if (!ms_List.Contains(this)) ms_List.Add(this); }
    protected virtual void OnDisable() { ms_List.Remove(this); }

    protected virtual void Start()
    {
        mStarted = true;
        mIsActive = !startsActive;
        bool instant = instantTween;
        instantTween = true;
        Set(startsActive);
        instantTween = instant;
    }

    protected virtual void OnClick()
    {
        if (enabled) value = !value;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            startsActive = state;
            return;
        }
        if (mIsActive == state) return;

        if (state && group != 0)
        {
            ms_List.RemoveAll(t => t == null);
            foreach (UIToggle other in ms_List.ToArray())
            {
                if (other != this && other.group == group) other.Set(false);
            }
        }
        mIsActive = state;

        if (activeSprite != null && instantTween) activeSprite.alpha = state ? 1f : 0f;

        UIToggle prev = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = prev; }
    }

    protected virtual void Update()
    {
        if (activeSprite == null) return;
        float target = mIsActive ? 1f : 0f;
        float a = activeSprite.alpha;
        if (a != target)
        {
            float step = Time.unscaledDeltaTime / FadeSeconds;
            activeSprite.alpha = a < target ? Mathf.Min(target, a + step) : Mathf.Max(target, a - step);
        }
    }
}
