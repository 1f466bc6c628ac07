/*
 * Defines two game events about power-up mods: one carries a mod prefab, what happened to it and
 * its board spot, the other a board spot and the mod type activated there.
 */
using UnityEngine;

public class PuzzlePieceModEvent : ZGameEvent
{
    public GameObject prefab { get; private set; }
    public actions action { get; private set; }
    public BoardSpot bs { get; private set; }

    public enum actions : int
    {
        created = 0,
        activated,
        destroyed,
    }
    public PuzzlePieceModEvent(GameObject ppmPrefab, actions eAction, BoardSpot boardSpot)
    {
        this.prefab = ppmPrefab;
        this.action = eAction;
        this.bs = boardSpot;
    }

    public PuzzlePieceMod puzzlePieceMod
    {
        // Fetches the component from the prefab on each read.
        get { return prefab.GetComponent<PuzzlePieceMod>(); }
    }
}


public class PuzzlePieceModActivatedEvent : ZGameEvent
{
    public BoardSpot boardSpot { get; private set; }
    public PuzzlePieceMod.eTypes mod { get; private set; }

    public PuzzlePieceModActivatedEvent(BoardSpot bs, PuzzlePieceMod.eTypes pm)
    {
        this.boardSpot = bs;
        this.mod = pm;
    }
}
