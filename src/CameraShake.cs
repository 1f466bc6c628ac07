/*
 * Plays a shake animation on this object's Animator whenever a CameraShakeEvent is raised while
 * the component is enabled. The event's intensity becomes the weight of animator layer 1 before
 * the "shake" trigger is set. Without an Animator the component destroys itself in Awake.
 */
using System;
using UnityEngine;

/// <summary>
/// Carries the shake intensity, used as an animator layer weight.
/// </summary>
public class CameraShakeEvent : ZGameEvent
{
    public CameraShakeEvent(float intensity)
    {
        this.intensity = intensity;
    }

    public float intensity { get; private set; }
}

public class CameraShake : MonoBehaviour
{
    private Animator m_Animator;

    private void Awake()
    {
        this.m_Animator = base.GetComponent<Animator>();
        if (this.m_Animator == null)
        {
            UnityEngine.Object.Destroy(this);
        }
    }

    private void OnEnable()
    {
        ZEventSystem.AddListener<CameraShakeEvent>(new ZEventSystem.EventDelegate<CameraShakeEvent>(this.OnCameraShakeEvent));
    }

    private void OnDisable()
    {
        ZEventSystem.RemoveListener<CameraShakeEvent>(new ZEventSystem.EventDelegate<CameraShakeEvent>(this.OnCameraShakeEvent));
    }

    private void OnCameraShakeEvent(CameraShakeEvent e)
    {
        // A weight of 0 makes layer 1 contribute nothing, so the shake on that layer has no
        // effect.
        this.m_Animator.SetLayerWeight(1, e.intensity);
        this.m_Animator.SetTrigger("shake");
    }
}
