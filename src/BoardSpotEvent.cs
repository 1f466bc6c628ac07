using UnityEngine;

/// <summary>
/// Raised when something on a board spot is hit or removed; prefab is the thing's prefab.
/// </summary>
public class BoardSpotEvent : ZGameEvent
{
	public enum eAction
	{
		hit,
		CaseHit,
		remove
	}

	public BoardSpotEvent(BoardSpot bs, GameObject goPrefab, eAction a)
	{
		boardSpot = bs;
		prefab = goPrefab;
		action = a;
	}

	public BoardSpot boardSpot { get; private set; }
	public GameObject prefab { get; private set; }
	public eAction action { get; private set; }
}
