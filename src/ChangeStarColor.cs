/*
 * Swaps a renderer's material for one of a list when the animator events "setstar1" to "setstar3"
 * arrive, keeping the old render queue. The listener is registered in OnEnable and removed in
 * OnDisable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChangeStarColor : MonoBehaviour
{
    public List<Material> m_Materials;

    private ZEventBank m_EventBank;

    public MeshRenderer m_Renderer;

    private void OnEnable()
    {
        this.m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<AnimatorEvent>(new ZEventSystem.EventDelegate<AnimatorEvent>(this.OnAnimatorEvent))
        });
    }

    private void OnDisable()
    {
        this.m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Any other event name, or a null one, is ignored.
    /// </summary>
    private void OnAnimatorEvent(AnimatorEvent e)
    {
        string animatorEvent = e.animatorEvent;
        if (animatorEvent != null)
        {
            if (animatorEvent == "setstar1")
            {
                this.SetStar(1);
            }
            else if (animatorEvent == "setstar2")
            {
                this.SetStar(2);
            }
            else if (animatorEvent == "setstar3")
            {
                this.SetStar(3);
            }
        }
    }

    /// <summary>
    /// Star numbers are 1-based, so star 1 uses m_Materials[0]; 0, negative values or numbers past
    /// the list's count do nothing.
    /// </summary>
    public void SetStar(int star)
    {
        star--;
        if (star >= 0 && star < this.m_Materials.Count)
        {
            // The render queue is carried over so the new material draws in the same order as the
            // one it replaces.
            int renderQueue = this.m_Renderer.material.renderQueue;
            this.m_Renderer.material = this.m_Materials[star];
            this.m_Renderer.material.renderQueue = renderQueue;
        }
    }
}
