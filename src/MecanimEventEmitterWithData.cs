/*
 * Works like the plain emitter, but takes its event data from a MecanimEventData component. Start
 * requires animator, controller and data, and disables the component if any is missing. It then
 * converts the data once through LoadData. Each Update passes that result and the lastStates map
 * to GetEvents, then sends every returned event as a message routed by emitType.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable 0219, 0414

public class MecanimEventEmitterWithData : MonoBehaviour {
    public UnityEngine.Object animatorController;
    public Animator animator;
    public MecanimEventEmitTypes emitType;

    public MecanimEventData data;

    Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> loadedData;
    /// <summary>
    /// Created once and handed to GetEvents every frame, so its contents carry over between frames
    /// for the component's lifetime.
    /// </summary>
    Dictionary<int, Dictionary<int, AnimatorStateInfo>> lastStates = new Dictionary<int, Dictionary<int, AnimatorStateInfo>>();

    // Use this for initialization
    void Start() {
        if (animator == null) {
            enabled = false;
            return;
        }

        if (animatorController == null) {
            enabled = false;
            return;
        }

        if (data == null) {
            enabled = false;
            return;
        }

        // Built only once, here. Update has no null checks of its own and relies on Start having
        // disabled the component when a reference was missing.
        loadedData = MecanimEventManager.LoadData(data);
    }

    // Update is called once per frame
    void Update() {
        // The routing below matches the plain emitter: Upwards, Broadcast, or this object only,
        // with the parameter omitted when paramType is None.
        MecanimEvent[] events = MecanimEventManager.GetEvents(loadedData, lastStates, animatorController.GetInstanceID(), animator);
        if (events == null)
            return;

        foreach (MecanimEvent evt in events) {
            MecanimEvent.SetCurrentContext(evt);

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
