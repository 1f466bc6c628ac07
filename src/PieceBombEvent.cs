/*
 * Two events with no data, marking when a piece bomb starts and when it detonates.
 */
using UnityEngine;

public class PieceBombStartEvent : ZGameEvent
{
	public PieceBombStartEvent()
	{
	}
}

public class PieceBombDetonateEvent : ZGameEvent
{
	public PieceBombDetonateEvent()
	{
	}
}
