using UnityEngine;

/// <summary>
/// Raised by InputTracker for a recognised gesture, with its start and end screen positions.
/// </summary>
public class InputGestureEvent : ZGameEvent
{
	public enum eGesture
	{
		none,
		Tap,
		SwipeU,
		SwipeD,
		SwipeL,
		SwipeR,
		Swipe
	}

	public InputGestureEvent(eGesture g, Vector2 vStart, Vector2 vEnd)
	{
		gesture = g;
		start = vStart;
		end = vEnd;
	}

	public eGesture gesture { get; private set; }
	public Vector2 start { get; private set; }
	public Vector2 end { get; private set; }
}
