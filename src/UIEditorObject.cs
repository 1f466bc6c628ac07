/*
 * Deactivates its own game object in Start, since bShow is always true.
 */
using UnityEngine;

public class UIEditorObject : MonoBehaviour
{
    public bool m_ShowInWebplayer = false;

    void Start()
    {
        bool bShow = true;

        NGUITools.SetActive(gameObject, (bShow == false));
    }
}
