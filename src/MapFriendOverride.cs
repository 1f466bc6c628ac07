/*
 * Base for map objects that can replace a friend display and react to taps. While m_IsOveridden is
 * set, an input start arms a check. Input moves then raycast against the first child collider,
 * which is found and enabled on first use. An input stop after a hit calls FriendOverrideClicked
 * unless a modal dialog is open.
 */
using UnityEngine;

public abstract class MapFriendOverride : MonoBehaviour {
    Collider m_Collider;

    protected bool m_IsOveridden;
    bool m_Hit;
    bool allowTrigger;

    public abstract void FriendOverrideClicked();

    protected void OnEnable() {
        ZEventSystem.AddListener<InputMoveEvent>(this.OnInputMoveEvent);
        ZEventSystem.AddListener<InputStartEvent>(this.OnInputStartEvent);
        ZEventSystem.AddListener<InputStopEvent>(this.OnInputStopEvent);
    }

    protected void OnDisable() {
        ZEventSystem.RemoveListener<InputMoveEvent>(this.OnInputMoveEvent);
        ZEventSystem.RemoveListener<InputStartEvent>(this.OnInputStartEvent);
        ZEventSystem.RemoveListener<InputStopEvent>(this.OnInputStopEvent);
    }

    void OnInputStartEvent(InputStartEvent e) {
        if(m_IsOveridden) {
            allowTrigger = true;
        }
    }

    void OnInputMoveEvent(InputMoveEvent e) {
        // Moves are ignored unless a start has just armed the check or the pointer is still over
        // the object.
        if(!m_Hit && !allowTrigger) {
            return;
        }

        if(m_Collider == null) {
            m_Collider = GetComponentInChildren<Collider>();
            m_Collider.enabled = true;
        }

        if(e == null || e.posTime == null || m_Collider == null || UIGlobal.instance.isModalDialogActive()) {
            return;
        }
        Ray ray = Camera.main.ScreenPointToRay(e.posTime.m_vPos);
        RaycastHit hit; 
        hit = new RaycastHit();

        bool bWeHit = m_Collider.Raycast(ray, out hit, 100.0f);

        // A hit can only begin on the first move after a start, and it lasts while later moves
        // keep hitting. Moving off clears it.
        m_Hit = (allowTrigger && bWeHit) || (m_Hit && bWeHit);
        allowTrigger = false;
    }

    void OnInputStopEvent(InputStopEvent e) {
        if(m_Hit && !UIGlobal.instance.isModalDialogActive()) {
            FriendOverrideClicked();
            m_Hit = false;
        }
    }
}
