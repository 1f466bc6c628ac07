/*
 * Raises a CameraShakeEvent with the given intensity, so any caller holding this component can
 * reach all shake listeners.
 */
using UnityEngine;

public class CameraShakeEventRaiser : MonoBehaviour
{
    public void RaiseCameraShakeEvent(float intensity)
    {
        ZEventSystem.Raise<CameraShakeEvent>(new CameraShakeEvent(intensity));
    }
}
