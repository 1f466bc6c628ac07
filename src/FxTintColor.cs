using UnityEngine;
using System.Collections;

/// <summary>
/// Sets the "_TintColor" of every listed renderer from the puzzle piece found under this object's
/// position, or from a color given directly.
/// </summary>
public class FxTintColor : MonoBehaviour {
    public bool m_MainColor = false;
    public Renderer[] m_Renderers;

    private bool m_bColorSet = false;
    private MaterialPropertyBlock materialProperty;
    // This script is triggered by a piece shattering.  We check the puzzle for the piece relative to our position
    // and take its color to use. We delay this so the puzzle will be updated from pool differences during input events
    void OnEnable() {
        m_bColorSet = false;
        StartCoroutine(crSetColor());
    }

    /// <summary>
    /// Waits at least one frame before every try, so the board has caught up with pool changes made
    /// during input, and keeps retrying each frame until a piece is found.
    /// </summary>
    IEnumerator crSetColor() {
        do {
            yield return null;
        } while (!TrySetColor());
    }

    public void SetColor(Color color) {
        // A fresh block per call, so only "_TintColor" is set and any property set earlier through
        // a block is cleared.
        MaterialPropertyBlock m = new MaterialPropertyBlock();
        m.Clear();
        m.AddColor("_TintColor", color);

        foreach (Renderer r in m_Renderers) {
            if (r != null){
                r.SetPropertyBlock(m);
            }
        }
        m_bColorSet = true;
    }

    /// <summary>
    /// Writing through .material gives each renderer its own material instance, unlike the
    /// property-block path. Null renderers are not skipped here.
    /// </summary>
    public void SetColorDirect(Color color) {
        foreach (Renderer r in m_Renderers) {
            if (m_MainColor) {
                r.material.SetColor("_Color", color);
            }
            r.material.SetColor("_TintColor", color);
        }
        m_bColorSet = true;
    }

    /// <summary>
    /// Touches only "_Color" and leaves m_bColorSet unchanged, so a pending board lookup still
    /// runs.
    /// </summary>
    public void SetMultColorDirect(Color color) {
        if (!m_MainColor) return;

        foreach (Renderer r in m_Renderers) {
            r.material.SetColor("_Color", color);
        }
    }

    bool TrySetColor() {
        // A color set by hand before the coroutine's first try wins over the board lookup.
        if (m_bColorSet) {
            return true;
        }

        Puzzle puzzle = Puzzle.get;

        // Confirm there is a puzzle getting input (null if not in puzzle game state)
        if (puzzle == null) {
            return false;
        }

        // Get the spot under us on the board and see if it has a piece on it
        Vector2 puzzleSpace = puzzle.transform.worldToLocalMatrix.MultiplyPoint(transform.position);
        BoardSpot spot = puzzle.GetBoardSpot(puzzleSpace);
        if (spot == null) {
            return false;
        }

        PuzzlePiece piece = spot.puzzlePiece;
        if (piece == null) {
            return false;
        }

        // The block is made once and reused, because TrySetColor can run every frame while it
        // waits.
        materialProperty = materialProperty??new MaterialPropertyBlock();

        materialProperty.Clear();
        materialProperty.AddColor("_TintColor", piece.m_FXColor);
        foreach (Renderer r in m_Renderers) {
            if (r == null) {
                continue;
            }
            r.SetPropertyBlock(materialProperty);
        }
        return true;
    }
}
