/*
 * Each frame, turns events for an Animator into Unity messages. Update asks MecanimEventManager
 * for the events matching the controller's instance ID and the animator. It makes each event the
 * current context, then sends its functionName to receivers chosen by emitType. The event's
 * parameter is sent too unless paramType is None.
 */
using System;
using UnityEngine;
#pragma warning disable 0219, 0414

public class MecanimEventEmitter : MonoBehaviour {
    public UnityEngine.Object animatorController;
    public Animator animator;
    public MecanimEventEmitTypes emitType;

    /// <summary>
    /// Assigning a controller re-enables the component, which Start may have disabled for a missing
    /// reference.
    /// </summary>
    public void SetController(UnityEngine.Object animatorController) {
        this.animatorController = animatorController;
        enabled = true;
    }

    void Start() {
        if (animator == null) {
            enabled = false;
            return;
        }

        if (animatorController == null) {
            enabled = false;
            return;
        }
    }

    // Update is called once per frame
    void Update() {
        // SetController can enable the component with a null controller; this stops GetInstanceID
        // being called on it.
        if (animatorController == null)
            return;

        MecanimEvent[] events = MecanimEventManager.GetEvents(animatorController.GetInstanceID(), animator);
        if (events == null)
            return;

        foreach (MecanimEvent evt in events) {
            MecanimEvent.SetCurrentContext(evt);

            // Upwards reaches this object and its parents, and Broadcast reaches this object and
            // its children; any other value reaches only this object. DontRequireReceiver means no
            // error when nothing handles the name.
            switch (emitType) {
                case MecanimEventEmitTypes.Upwards:
                    if (evt.paramType == MecanimEventParamTypes.None)
                        SendMessageUpwards(evt.functionName, SendMessageOptions.DontRequireReceiver);
                    else
                        SendMessageUpwards(evt.functionName, evt.parameter, SendMessageOptions.DontRequireReceiver);
                    break;
                case MecanimEventEmitTypes.Broadcast:
                    if (evt.paramType == MecanimEventParamTypes.None)
                        BroadcastMessage(evt.functionName, SendMessageOptions.DontRequireReceiver);
                    else
                        BroadcastMessage(evt.functionName, evt.parameter, SendMessageOptions.DontRequireReceiver);
                    break;
                default:
                    if (evt.paramType == MecanimEventParamTypes.None)
                        SendMessage(evt.functionName, SendMessageOptions.DontRequireReceiver);
                    else
                        SendMessage(evt.functionName, evt.parameter, SendMessageOptions.DontRequireReceiver);
                    break;
            }
        }
    }
}
