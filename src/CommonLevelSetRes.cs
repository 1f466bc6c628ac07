/*
 * Holds the level set's prefab tables and resolves piece, bomb and combo types to prefabs by
 * index. Build must run first: it refreshes the Egg slot from the loaded objective resources,
 * shuffles a remap table for colors P1..P4, then records a reverse lookup from prefab to type.
 * getPrefab applies that shuffle to the four base colors and their bombs unless told to skip it,
 * and Derandomize resets it to the identity mapping.
 */
using System;

using UnityEngine;
using AI;

using System.Collections.Generic;

public class CommonLevelSetRes : ScriptableObject
{
    /// <summary>
    /// Values index m_Prefabs. The bomb block holds four entries per color in the order RowClear,
    /// ColumnClear, AreaBomb, Square, so P3_AreaBomb is 24 + 4 * 2 + 2 = 34; getPiecePrefabType and
    /// getPrefab rely on this layout.
    /// </summary>
    public enum ePrefabTypes
    {
        Invalid         = -1, // Invalid type
        DummyPiece      = 0,  // should be unused
        // NOTE: These enumeration values must align with PuzzlePiece::eMatchingPieceType + 1
        P1,                   // 1
        P2,
        P3,
        P4,
        P5,
        P6,
        NonMatching,
        Unused2,
        // Don't want to restructure the prefabTypes, so the stand upped types get their own spot
        Pres1,                               //9
        Pres2,                               //10
        Pres3,
        Unused3,                //12
        Unused4,

        Unused5,
        Unused6,
        Unused7,

        Unused8,                //17

        FoodExplosionFX,
        Unused8a,

        NextChapterImage,
        IceBlock1,//particles are attached to this model on ice 1
        Unused9,
        Unused10,

        // NOTE: These enumeration values must align with:
        // eColorTypes - 1 + prefab type offset
        // where prefab type offset = eProductTypes * eColorType (to account for a bomb for each color type)
        P1_RowClear = 24,
        P1_ColumnClear,
        P1_AreaBomb,
        P1_Square,
        P2_RowClear,            // 28
        P2_ColumnClear,
        P2_AreaBomb,
        P2_Square,
        P3_RowClear,            // 32
        P3_ColumnClear,
        P3_AreaBomb,
        P3_Square,
        P4_RowClear,            // 36
        P4_ColumnClear,
        P4_AreaBomb,
        P4_Square,
        P5_RowClear,            // 40
        P5_ColumnClear,
        P5_AreaBomb,
        P5_Square,
        P6_RowClear,            // 44
        P6_ColumnClear,
        P6_AreaBomb,
        P6_Square,

        // normal & super color bombs
        ColorBomb,
        SuperColorBomb,
        
        Unused11,               //50
        Unused12,                 //51

        Unused13,
        Climber,//first prop type.
        Egg,
        FallingBlock,
        ClimberRope,

        JamContainer,//the prefab for the Jam,
        Attractor,//the attractor prop piece.(akaMagnetBomb)
        MysteryBox,//the prefab for the mysterybox.

        Unused16, // Was ChiliPepperRope
        Unused17, // Was ChiliPepper
        Cupcake,                //EUCupcake
        Unused18,

        // used by power-up piece fill removal
        Unused19,
        Unused20,
        Unused21,
        Unused22,
        Unused23,

        // used by action piece fill removal
        FromFill,
        SuperBomb,
    }

    public enum eComboPrefabTypes
    {
        Invalid = -1,// invalid type
        RowClear = 0,// row clear
        ColumnClear,
        Bomb,
        FatRowClear,
        FatColumnClear,
        RowAndColumnClear,
        DoubleBomb,
        ColorBomb,
        ReplaceColorBomb,
        DoubleColorBomb,
        TouchBomb,
        ReplaceRowClear,
        ReplaceColumnClear,
        ReplaceBomb,
        ReplaceTouchBomb,
        TripleRowClear,
        TripleColumnClear,
        ReplaceAIBomb,
        TouchAIBomb,
        SuperBomb,
        DoubleAIBomb,
        AttractorBomb,
        Growing,
        MysteryBox,
    }

    /// <summary>
    /// Raised by the constructor and lowered by the finalizer, so it counts instances not yet
    /// finalized.
    /// </summary>
    public static int ms_nInstanceCount = 0;

    // VARIABLES  
    // UNIQUE TO THE OBJECT
    //
    //	Board Objects
    //

    public GameObject m_MatchBorder;
    public GameObject m_DecorateIcon;
    public GameObject m_RevealIcon;
    public GameObject m_DropperOrderIcon;
    public GameObject m_LockOrderIcon;
    public GameObject m_JellyOrderIcon;
    public GameObject m_FTUEFinger;
    public GameObject m_FTUEInstructions;
    public GameObject m_FTUESkip;

    public string m_OutdoorRestaurantRes;
    public string m_IndoorRestaurantRes;
    public string m_TutorialRestaurantRes;
    public string m_BossRestaurantRes;

    /// <summary>
    /// Indexed by ePrefabTypes; empty slots and indices past the end make getPrefab return null.
    /// </summary>
    public GameObject[] m_Prefabs;

    // CONSTRUCTOR
    private CommonLevelSetRes()
    {
        ms_nInstanceCount++;
    }

    // DESTRUCTOR
    ~CommonLevelSetRes()
    {
        ms_nInstanceCount--;
    }

    /// <summary>
    /// One offset per base color P1..P4, null until Randomize or Build runs; getPrefab reads it
    /// whenever remapping is not skipped.
    /// </summary>
    private List<int> m_colorRemapOffset;
    /// <summary>
    /// Created by Build and not refreshed by later Randomize or Derandomize calls.
    /// </summary>
    private Dictionary<GameObject, ePrefabTypes> m_pUniquePrefabToTypeDictionary;

    #region Public Functions

    /// <summary>
    /// Without the objective resource manager or a loaded egg objective, the Egg slot keeps the
    /// asset's own prefab.
    /// </summary>
    private void CacheFromObjectiveRes()
    {
        if (ObjectiveResManager.instance == null)
        {
            return;
        }

        ObjectiveBaseRes pEggRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.Egg.ToString());
        if (pEggRes != null)
        {
            m_Prefabs[(int)ePrefabTypes.Egg] = pEggRes.GetBasePrefab(PuzzleLevel.CollectibleRequirement.CTypes.Egg.ToString());
        }
    }

    /// <summary>
    /// Piece types sit one below their ePrefabTypes entries, so value 0 looks up P1 before
    /// remapping.
    /// </summary>
    public GameObject getPrefab(PuzzlePiece.eMatchingPieceType ePieceType)
    {
        return getPrefab((ePrefabTypes)((int)ePieceType + 1));
    }

    /// <summary>
    /// Swaps P1..P4 and their bombs to the shuffled color unless bSkipRemapping is set; other types
    /// are looked up unchanged. With offsets {2, -1, 1, -2}, P1 (1) becomes 1 + 2 = 3 and the P3
    /// prefab is returned.
    /// </summary>
    public GameObject getPrefab(ePrefabTypes ePrefabType, bool bSkipRemapping = false)
    {
        ePrefabTypes eRemappedPrefabType = ePrefabType;
        if (!bSkipRemapping)
        {
            if (ePrefabType >= ePrefabTypes.P1 && ePrefabType <= ePrefabTypes.P4)
            {
                int nRemapIndex = (int)ePrefabType - 1;
                eRemappedPrefabType = (ePrefabTypes)((int)ePrefabType + m_colorRemapOffset[nRemapIndex]);
            }

            if (ePrefabType >= ePrefabTypes.P1_RowClear && ePrefabType <= ePrefabTypes.P4_Square)
            {
                // Dividing the distance from P1_RowClear by four gives the color slot: P2_AreaBomb
                // (30) gives 1, and offset -1 turns it into 30 - 4 = 26, P1_AreaBomb.
                int nRemapIndex = (int)(ePrefabType - ePrefabTypes.P1_RowClear) / 4;
                eRemappedPrefabType = (ePrefabTypes)((int)ePrefabType + (4 * m_colorRemapOffset[nRemapIndex]));
            }
        }

        if (AIUtils.InRange((int)eRemappedPrefabType, 0, m_Prefabs.Length - 1))
        {
            return m_Prefabs[(int)eRemappedPrefabType];
        }

        return null;
    }

    /// <summary>
    /// Returns the type Build recorded for the prefab; Build must have run, since it creates the
    /// dictionary.
    /// </summary>
    public bool TryGetUniquePrefabType(GameObject pPrefab, out ePrefabTypes eType)
    {
        return m_pUniquePrefabToTypeDictionary.TryGetValue(pPrefab, out eType);
    }

    /// <summary>
    /// Maps a color and modifier to a type without color remapping. Plain and growing pieces use
    /// the base entry, ColorBomb and SuperBomb ignore color, and bomb modifiers add four per color
    /// step: piece type 2 with RowClear gives 24 + 8 = 32, P3_RowClear. Any other modifier yields
    /// Invalid.
    /// </summary>
    public ePrefabTypes getPiecePrefabType(PuzzlePiece.eMatchingPieceType ePieceType, PuzzlePieceMod.eTypes eModType = PuzzlePieceMod.eTypes.invalid)
    {
        ePrefabTypes eRemappedPrefabType = ePrefabTypes.Invalid;

        if (eModType == PuzzlePieceMod.eTypes.invalid ||
            eModType == PuzzlePieceMod.eTypes.GrowingGem)
        {
            eRemappedPrefabType = (ePrefabTypes)(1 + (int)ePieceType);
        }
        else if (eModType == PuzzlePieceMod.eTypes.ColorBomb)
        {
            eRemappedPrefabType = ePrefabTypes.ColorBomb;
        }
        else if (eModType == PuzzlePieceMod.eTypes.SuperBomb)
        {
            eRemappedPrefabType = ePrefabTypes.SuperBomb;
        }
        else
        {
            ePrefabTypes ePiece = ePrefabTypes.Invalid;
            switch (eModType)
            {
            case PuzzlePieceMod.eTypes.RowClear:
                ePiece = ePrefabTypes.P1_RowClear;
                break;
            case PuzzlePieceMod.eTypes.ColumnClear:
                ePiece = ePrefabTypes.P1_ColumnClear;
                break;
            case PuzzlePieceMod.eTypes.Bomb:
                ePiece = ePrefabTypes.P1_AreaBomb;
                break;
            case PuzzlePieceMod.eTypes.Square:
            case PuzzlePieceMod.eTypes.TouchBomb:
            case PuzzlePieceMod.eTypes.TouchAIBomb:
                ePiece = ePrefabTypes.P1_Square;
                break;
            }

            if (ePiece >= 0)
            {
                eRemappedPrefabType = (ePrefabTypes)((int)ePiece + ((int)ePieceType * 4));
            }
        }

        return eRemappedPrefabType < 0 ? ePrefabTypes.Invalid : eRemappedPrefabType;
    }
    
    public GameObject getPiecePrefab( PuzzlePiece.eMatchingPieceType ePieceType,
                                      PuzzlePieceMod.eTypes eModType = PuzzlePieceMod.eTypes.invalid ) {
        ePrefabTypes ePiece = getPiecePrefabType(ePieceType, eModType);

        // Skips remapping, so this path always returns the piece's own color prefab whatever the
        // current shuffle.
        return ePiece == ePrefabTypes.Invalid ? null : getPrefab(ePiece, true);
    }

    public GameObject getComboPrefab(eComboPrefabTypes ePrefabType)
    {
        if (AIUtils.InRange((int)ePrefabType, 0, m_ComboPrefabs.Length - 1))
        {
            return m_ComboPrefabs[(int)ePrefabType];
        }
        return null;
    }

    public GameObject[] m_ComboPrefabs;

    //
    //
    //  RANDOM SETS
    //
    //

    private void InitializeRandomSets()
    {
        // Rebuilds the offsets from a shuffle of P1..P4, so the four base colors map onto each
        // other one-to-one.
        m_colorRemapOffset = new List<int>(4);

        // setup the possible color mappings!
        // we want to be able to remap the color of a prefab.
        // the original P1..4 prefabs have a corresponding one for each color type

        // Shuffle the pieces, so they're not always in the same order.
        // We shuffle the four base prefab types; NonMatching and DummyPiece are excluded from the list
        List<ePrefabTypes> indexes = new List<ePrefabTypes>{ ePrefabTypes.P1, ePrefabTypes.P2, ePrefabTypes.P3, ePrefabTypes.P4 };
        
        //........................................... Shuffle everything
        AIUtils.Shuffle<ePrefabTypes>(indexes);

        for (int i = 0; i < indexes.Count; ++i)
        {
            // With order {P3, P1, P4, P2}, slot 0 gets 3 - 1 = 2 and slot 1 gets 1 - 2 = -1, so P1
            // resolves to P3 and P2 to P1.
            int offset = (int)indexes[i] - (1 + i); // 1, +1 = 2, +2 = 3, +3 = 4, etc. Any amount over the colorId is how much we need to shift

            m_colorRemapOffset.Add(offset);
        }
    }

    public void Randomize()
    {
        InitializeRandomSets();
    }

    /// <summary>
    /// Zero offsets make getPrefab return each color's own prefab until the next Randomize.
    /// </summary>
    public void Derandomize()
    {
        for (int i = 0; i < m_colorRemapOffset.Count; ++i)
        {
            m_colorRemapOffset[i] = 0;
        }
    }

    //
    // Utility
    //

    public void Build()
    {
        CacheFromObjectiveRes();

        m_pUniquePrefabToTypeDictionary = new Dictionary<GameObject, ePrefabTypes>();
        // Shuffling before the scan keys each color prefab under the type that currently resolves
        // to it, and a prefab reached from several types keeps the first one enumerated.
        Randomize();

        Array types = Enum.GetValues(typeof(ePrefabTypes));
        foreach (ePrefabTypes eType in types)
        { 
            GameObject pPrefab = getPrefab(eType, false);
            if (pPrefab != null)
            {
                ePrefabTypes eOtherType;
                if (m_pUniquePrefabToTypeDictionary.TryGetValue(pPrefab, out eOtherType))
                {
                    continue;
                }

                m_pUniquePrefabToTypeDictionary.Add(pPrefab, eType);
            }
        }
    }

    #endregion
}
