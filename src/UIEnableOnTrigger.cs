/*
 * Activates a list of game objects when the input message selected in m_Trigger arrives, either at
 * once or after m_Delay seconds. Each handler acts only while the component is enabled and its
 * trigger is the selected one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEnableOnTrigger : MonoBehaviour
{
    public enum Trigger
    {
        OnClick,
        OnPress,
        OnRelease
    }

    public Trigger m_Trigger;
    public float m_Delay;
    public List<GameObject> m_GameObjects;

    private void OnClick()
    {
        if (enabled && m_Trigger == Trigger.OnClick)
        {
            OnTrigger();
        }
    }

    private void OnPress()
    {
        if (enabled && m_Trigger == Trigger.OnPress)
        {
            OnTrigger();
        }
    }

    private void OnRelease()
    {
        if (enabled && m_Trigger == Trigger.OnRelease)
        {
            OnTrigger();
        }
    }

    private void OnTrigger()
    {
        // A zero or negative delay activates the objects at once. A positive delay waits in a
        // coroutine, which stops if this object is deactivated first.
        if (m_Delay <= 0.0f)
        {
            EnableGameObjects();
        }
        else
        {
            StartCoroutine(EnableGameObjectsDelayed());
        }
    }

    IEnumerator EnableGameObjectsDelayed()
    {
        yield return new WaitForSeconds(m_Delay);

        EnableGameObjects();
    }

    private void EnableGameObjects()
    {
        // Null entries are passed to setActiveSafe as they are.
        foreach (GameObject oGo in m_GameObjects)
        {
            UIGlobal.setActiveSafe(oGo, true);
        }
    }
}
