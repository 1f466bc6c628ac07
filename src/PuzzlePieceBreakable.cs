/*
 * Tracks whether a piece is broken and, when a PuzzlePiece is on the same object, plays the
 * matching reset or break effect; the flag changes even without one.
 */
using UnityEngine;

public class PuzzlePieceBreakable : MonoBehaviour
{
    public PieceEffect m_ResetEffect;
    public PieceEffect m_BreakEffect;

    public bool broken { get; private set; }

    public void Reset()
    {
        broken = false;
        PuzzlePiece pp = GetComponent<PuzzlePiece>();
        if (pp == null)
            return;
        m_ResetEffect.PlayPieceEffect(pp, null, null, null);
    }

    public void Break()
    {
        broken = true;
        PuzzlePiece pp = GetComponent<PuzzlePiece>();
        if (pp == null)
            return;
        m_BreakEffect.PlayPieceEffect(pp, null, null, null);
    }

}
