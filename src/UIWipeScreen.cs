/*
 * Declares two game event types that carry no fields: DismissScreenWipe and WipeDoneEvent.
 */
using UnityEngine;

public class DismissScreenWipe : ZGameEvent {
	
	public DismissScreenWipe() {}
}

public class WipeDoneEvent : ZGameEvent {
	
	public WipeDoneEvent() {}
}
