/*
 * Dims the puzzle while this object is active, except for the listed focusable types, and ends the
 * dim when it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerPuzzleDim : MonoBehaviour {
    public List<FTUEFocusable.FTUEDimType> m_LeaveUndimmed;

    void OnEnable() {
        ZEventSystem.Raise(new FTUEDimEvent(m_LeaveUndimmed, false));
    }
	void OnDisable () {
        ZEventSystem.Raise(new FTUEDimEnd());
    }
}
