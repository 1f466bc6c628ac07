// Stand-in for the NGUI UI framework's UIButton, written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clickable object: a click while enabled runs its onClick delegates. Disabling it also
/// disables its collider, so taps no longer reach the object.
/// </summary>
public class UIButton : MonoBehaviour
{
    /// <summary>The button whose onClick delegates are running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] bool mIsEnabled = true;

    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col != null ? col.enabled : mIsEnabled;
        }
        set
        {
            mIsEnabled = value;
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
        }
    }

    protected virtual void Awake()
    {
        UICamera.Hook();
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
