/*
 * Event carrying the whole-number star level that was just reached.
 */
using UnityEngine;

public class StarEarnedEvent : ZGameEvent
{
	public StarEarnedEvent(int nStarCount)
	{
		starCount = nStarCount;
	}

	public int starCount { get; private set; }
}
