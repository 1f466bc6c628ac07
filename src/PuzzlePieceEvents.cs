/*
 * Event payloads carrying a PuzzlePiece for creation, updates and motion changes; each exposes
 * properties that only its own constructor sets.
 */
using UnityEngine;

public class PuzzlePieceCreated : ZGameEvent
{
    public PuzzlePieceCreated(PuzzlePiece Piece) { pp = Piece; }
    public PuzzlePiece pp { get; private set; }
}

public class PuzzlePieceUpdated : ZGameEvent
{
    public PuzzlePieceUpdated(PuzzlePiece Piece) { pp = Piece; }
    public PuzzlePiece pp { get; private set; }
}

public class PuzzlePieceMotionEvent : ZGameEvent
{
    public PuzzlePieceMotionEvent(PuzzlePiece Piece, types t)
    { 
        pp = Piece;
        type = t;
    }
    /// <summary>
    /// Chains to the two-argument constructor to set the piece and type, then adds speed and
    /// direction; events built with the shorter constructor keep the defaults, speed 0 and dir
    /// Vector3.zero.
    /// </summary>
    public PuzzlePieceMotionEvent(PuzzlePiece Piece, types t, float fSpeed, Vector3 vDir) : this(Piece, t)
    {
        speed = fSpeed;
        dir = vDir;
    }
    public PuzzlePiece pp { get; private set; }
    public enum types
    {
        stackhit,
        bounceUpdate,
        startMoving,
        stopMoving,
        startMovingBS,
        stopMovingBS
    }
    public types type { get; private set; }
    public float speed { get; private set; }
    public Vector3 dir { get; private set; }
}
