/*
 * Builds one piece from m_BasicPiecePrefab and configures its PuzzlePiece from the level
 * resources: matching type, special-piece and piece settings looked up by m_PieceType and
 * m_ModType, replacement mesh, FX and border colours, and the power-up mod for m_ModType. An
 * object without a PuzzlePiece is returned unconfigured.
 */
using UnityEngine;

public class PuzzlePieceBuilder : MonoBehaviour
{
    public GameObject m_BasicPiecePrefab;
    public PuzzlePiece.eMatchingPieceType m_PieceType;
    public PuzzlePieceMod.eTypes m_ModType;

    public GameObject MakePiece(Transform parent, bool bAsChild)
    {
        GameObject go = Prefabber.Build(m_BasicPiecePrefab, parent, bAsChild);
        PuzzlePiece pp = go.GetComponent<PuzzlePiece>();
        if (pp != null )
        {
            // none leaves m_MatchingType as the prefab set it, so only typed pieces become
            // matching.
            if(m_PieceType != PuzzlePiece.eMatchingPieceType.none)
            {
                pp.m_MatchingType = PuzzlePiece.eMatchingTypes.matching;
            }
            pp.m_MatchingPieceType = m_PieceType;
            pp.SetSpecialPieceSettings(Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(m_ModType));
            // Looked up after m_MatchingPieceType is assigned, since the lookup reads it.
            pp.SetPieceSettings(Puzzle.get.puzzleLevelGameRes.m_PieceInfo.GetSettings(pp.m_MatchingPieceType, m_ModType));

            ReplacePieceMesh rpm = go.GetComponent<ReplacePieceMesh>();
            if(rpm != null && pp.pieceSettings != null)
            {
                rpm.ReplaceMesh(pp.pieceSettings.m_PieceGFX);
            }

            PuzzleLevelGameRes.PieceTypeSettings typeSettings = Puzzle.get.puzzleLevelGameRes.m_PieceInfo.GetTypeSettings(pp.m_MatchingPieceType);
            if (typeSettings != null)
            {
                pp.m_FXColor = typeSettings.m_FXColor;
                pp.m_FXColor2 = typeSettings.m_FXColor2;
                pp.m_BorderColor = typeSettings.m_BorderColor;
            }

            GameObject prefabMod = PuzzlePieceMod.GetPowerupMod(m_ModType); 
            pp.AttachSpecialPiece(prefabMod);

        }
        return go;
    }
}
