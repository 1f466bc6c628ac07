/*
 * Shows a piece's current layer for a special-piece type: SetType looks up the special-piece
 * settings and takes layer prefabs from the PuzzlePiece's settings, Setup turns a remaining-layer
 * count into the layer and builds it, and TryAddLayer advances the layer and swaps the mesh or
 * spawned prefab. Reset clears the type, layer, settings and spawned object.
 */
using UnityEngine;
using System.Collections.Generic;

public class PuzzlePieceLayered : MonoBehaviour
{
    public PuzzlePieceMod.eTypes type { get; private set; }

    private PuzzleLevelGameRes.SpecialPieceSettings m_pieceSettings;
    private bool m_replaceMesh = false;
    private List<GameObject> m_layerObjects;

    public int layer {get; set; }

    private GameObject m_goLayer { get; set; }


    /// <summary>
    /// Re-reads settings for the current type, so call after SetType. With 4 layer prefabs and
    /// nLayersLeft 1, layer becomes 3 and TryAddLayer(1) shows layer 4; 0 or less counts as all
    /// left. Nothing happens without settings or layer prefabs.
    /// </summary>
    public void Setup(int nLayersLeft)
    {
        m_pieceSettings = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(type);

        if (m_pieceSettings != null && m_layerObjects != null)
        {
            if (nLayersLeft <= 0)
                nLayersLeft = m_layerObjects.Count;
            layer = m_layerObjects.Count - nLayersLeft;
            TryAddLayer(1);
		}
	}

    public void Reset()
    {
        layer = 0;
        type = PuzzlePieceMod.eTypes.invalid;
        m_replaceMesh = false;

        if (m_goLayer != null)
        {
            ZDestroy.Destroy(m_goLayer, 0F, true);
            m_goLayer = null;
        }
        m_pieceSettings = null;
        m_layerObjects = null;
        Use(false);
    }

    public void Use(bool bUse)
    {

    }

    public void SetType(PuzzlePieceMod.eTypes modType)
    {
        this.type = modType;
        m_pieceSettings = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(type);

        PuzzlePiece pp = GetComponent<PuzzlePiece>();
        // Only a non-empty list is kept, so an empty one leaves m_layerObjects null and Setup
        // builds nothing.
        if (pp != null && pp.pieceSettings != null && pp.pieceSettings.m_Layers != null && pp.pieceSettings.m_Layers.Count > 0)
        {
            m_layerObjects = pp.pieceSettings.m_Layers;
        }
    }

    public bool HasLayers()
    {
        return (m_pieceSettings != null && m_pieceSettings.m_NumLayers > 0);
    }

    public bool Full()
    {
        if (m_pieceSettings == null)
            return true;

        if (!m_pieceSettings.m_DestroyOnlyWhenFullyBuilt)
            return true;

        int l = m_pieceSettings.m_NumLayers;
        return (layer >= l);
    }

    public bool TryAddLayer(int nCount)
    {
        PuzzlePiece pp = GetComponent<PuzzlePiece>();

        if (!HasLayers())
            return false;

        int numLayers = m_pieceSettings.m_NumLayers;
        int nLayer = layer;
        nLayer += nCount;

        // Fails without changes when the new layer would pass m_NumLayers.
        if (nLayer > numLayers)
            return false;


        if (m_goLayer != null)
        {
            ZDestroy.Destroy(m_goLayer, 0F, true);
            m_goLayer = null;
        }

        List<GameObject> layerObjects = m_layerObjects;
        if (layerObjects != null && layerObjects.Count > nLayer - 1)
        {
            ReplacePieceMesh rpm = pp.GetComponent<ReplacePieceMesh>();
            // m_ReplaceLayerObject forces a child prefab even when ReplacePieceMesh is present.
            if (rpm != null && !pp.pieceSettings.m_ReplaceLayerObject)
                rpm.ReplaceMesh(layerObjects[nLayer - 1]);
            else
                m_goLayer = Prefabber.Build(layerObjects[nLayer - 1], pp.transform, true);
        }

        layer = nLayer;
        return true;
    }

}
