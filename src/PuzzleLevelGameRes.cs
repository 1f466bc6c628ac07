/*
 * Holds the tuning data and prefab references for a match-three puzzle level as one
 * ScriptableObject, grouped into nested serializable settings classes. Build has to run after the
 * asset loads. It fills the forbidden-spot table, has several nested blocks index their serialized
 * lists into dictionaries or sorted lists, and copies objective prefabs from ObjectiveResManager
 * into the arrays with private setters. Lookups such as PieceInfo.GetTypeSettings,
 * SpecialPieceInfo.GetSettings, SplashBonusSettings.typeToBonus and the Pattern methods read
 * structures that only Build creates. Patterns turn a float value into a weighted pattern choice
 * and then into a piece sequence, while CascadeLimit.Evaluate leaves its per-call decision in its
 * own properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PuzzleLevelGameRes : ScriptableObject
{
    /// <summary>
    /// Raised by the private constructor and lowered by the finalizer, so it counts instances
    /// constructed but not yet finalized by the garbage collector, not instances still in use.
    /// </summary>
    public static int ms_nInstanceCount = 0;

    /// <summary>
    /// Blocks filled from the serialized asset; Build calls Build on the splash bonus, global
    /// logic, piece info, special piece info and pattern blocks, so those must be non-null when it
    /// runs.
    /// </summary>
    public SwapSettings m_SwapSettings;
    public FillSettings m_FillSettings;
    public CascadeSettings m_CascadeSettings;
    public SplashBonusSettings m_SplashBonusSettings;
    public DestroyBlockSettings m_DestroyBlockSettings;
    public DestroyPieceSettings m_DestroyPieceSettings;
    public PowerupSettings m_PowerupSettings;
    public SpecialOrderSettings m_SpecialOrderSettings;
    public FrostingSettings m_FrostingSettings;
    public PathSettings m_PathSettings;
    public BossSettings m_BossSettings;
    public HintSettings m_HintSettings;
    public AttaboySettings m_AttaboySettings;
    public PieceInfo m_PieceInfo;
    public SpecialPieceInfo m_SpecialPieceInfo;

    public GlobalLogic m_GlobalLogic;
    public int m_MinChainLength = 3;

    public List<MovesLeftReward> m_MovesLeftRewards;
    public List<Powerup> m_Powerups;
    public List<PieInfo> m_Pies;

    /// <summary>
    /// The get-only arrays here and below are assigned only in CacheFromObjectiveRes; each stays
    /// null if its objective resource is not loaded when Build runs.
    /// </summary>
    public GameObject[] m_pJellyList { get; private set; }
    public GameObject[] m_NonObjectiveJelly;
    public GameObject[] m_Jam;
    public GameObject[] m_MultiplyPiece;
    public GameObject[] m_pFrostingList { get; private set; }
    public GameObject[] m_Blockers;
    public GameObject[] m_MysteryBoxes;
    public GameObject[] m_Case;
    public GameObject[] m_Locks;
    public GameObject[] m_Stacks;
    public GameObject[] m_ConveyorBelts;
    /// <summary>
    /// Laid out in pairs per color, entry then exit portal, as read by GetPortal.
    /// </summary>
    public GameObject[] m_Portals;
    public GameObject[] m_Special;
    public GameObject[] m_pNonObjectiveJellyHidingList { get; private set; }
    public GameObject[] m_pBreakerList { get; private set; }
    public GameObject[] m_pBasketList { get; private set; }
    public PuzzlePieceMod[] m_PieceAddOns;
    public GameObject m_CustomerIcon;
    public PuzzlePieceMod m_FriendHammerMod;
    public PuzzlePieceMod m_DoubleSpatulaMod;

    public PuzzlePieceSet[] m_Sets;

    public enum Specials
    {
        fire,
        PendingJello,
    }

    public Patterns m_Patterns;

    /// <summary>
    /// NonSerialized, so it is never stored in the asset and exists only once Build has created it.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, bool> m_ForbiddenSpots;

    /// <summary>
    /// Private, so other classes cannot call new on it; Unity's own creation paths still run it and
    /// bump the shared counter.
    /// </summary>
    private PuzzleLevelGameRes()
    {
        ++ms_nInstanceCount;
    }

    /// <summary>
    /// Runs only when the garbage collector finalizes the object, which can happen well after Unity
    /// destroys it, so the counter lags behind.
    /// </summary>
    ~PuzzleLevelGameRes()
    {
        --ms_nInstanceCount;
    }

    /////////////////////////////////////////
    //
    // Build
    public void Build()
    {
        // A fresh dictionary on every call, so a repeated Build does not hit duplicate-key
        // exceptions from the Add calls below.
        m_ForbiddenSpots = new Dictionary<string, bool>();
        m_ForbiddenSpots.Add("XX", true);
        m_ForbiddenSpots.Add("XB", true);
        m_ForbiddenSpots.Add("XO", true);
        m_ForbiddenSpots.Add("XE", true);

        // A null settings block here throws and stops the rest of Build, including the prefab
        // caching at the end.
        m_SplashBonusSettings.Build();
        m_GlobalLogic.Build();
        m_PieceInfo.Build();
        m_SpecialPieceInfo.Build();
        m_Patterns.Build();

        // Must come after the nested builds only in the sense that Build stops before it if any of
        // them throws; it depends on ObjectiveResManager.instance already holding the loaded
        // objective resources.
        CacheFromObjectiveRes();
    }

    /// <summary>
    /// For each of five objective types, this looks up the loaded resource by the enum member's
    /// name and, when one is found, fills the matching prefab array with prefabs fetched by fixed
    /// names. A type whose resource is not loaded leaves its array untouched, which means null on
    /// the first Build.
    /// </summary>
    private void CacheFromObjectiveRes()
    {
        // The resource manager is keyed by the name string of the CTypes member, not by the enum
        // value.
        ObjectiveBaseRes frostRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.Frosting.ToString());
        if (frostRes != null)
        {
            m_pFrostingList = new GameObject[1];

            m_pFrostingList[0] = frostRes.GetBasePrefab("Frosting01");
        }

        ObjectiveBaseRes revealRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.BoardReveal.ToString());
        if (revealRes != null)
        {
            // Two hiding variants, stored in the same fixed order as the names requested.
            m_pNonObjectiveJellyHidingList = new GameObject[2];
            m_pNonObjectiveJellyHidingList[0] = revealRes.GetBasePrefab("NonObjectiveJellyHiding01");
            m_pNonObjectiveJellyHidingList[1] = revealRes.GetBasePrefab("NonObjectiveJellyHiding02");
        }

        ObjectiveBaseRes jellyRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.Jelly.ToString());
        if (jellyRes != null)
        {
            m_pJellyList = new GameObject[2];
            m_pJellyList[0] = jellyRes.GetBasePrefab("Jelly01");
            m_pJellyList[1] = jellyRes.GetBasePrefab("Jelly02");
        }

        ObjectiveBaseRes buildPathRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.BuildPath.ToString());
        if (buildPathRes != null)
        {
            // Writes into element 0 of the serialized m_NonObjectiveJelly rather than allocating
            // it, so the asset must supply at least one element; any other elements keep their
            // serialized prefabs.
            m_NonObjectiveJelly[0] = buildPathRes.GetBasePrefab("PathBlocker");
        }

        ObjectiveBaseRes eggRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.Egg.ToString());
        if (eggRes != null)
        {
            // The breaker and basket arrays are filled together from the same resource, so they
            // are either both set or both left as they were.
            m_pBreakerList = new GameObject[1];
            m_pBreakerList[0] = eggRes.GetBasePrefab("Breaker01");

            m_pBasketList = new GameObject[1];
            m_pBasketList[0] = eggRes.GetBasePrefab("Basket01");
        }
    }

    /// <summary>
    /// Each color owns two consecutive slots, with the exit portal at the odd one, and the index
    /// wraps by modulo. Example: with four portals, color 3 as an exit gives 3*2+1 = 7, and 7 % 4 =
    /// 3. A negative color gives a negative remainder, which is out of range, and an empty array
    /// makes the modulo throw DivideByZeroException.
    /// </summary>
    public GameObject GetPortal(int nColorIndex, bool bOutPortal)
    {
        int nPortalPairIndex = nColorIndex * 2 + (bOutPortal ? 1 : 0);
        int nPortalArrayIndex = nPortalPairIndex % m_Portals.Length;
        return m_Portals[nPortalArrayIndex];
    }

    /////////////////////////////////////////
    //
    // Patterns

    [Serializable]
    public class Patterns
    {

        public List<Pattern> m_Patterns;

        public void Build()
        {
            // Every pattern must be built before SelectPattern's result is used for
            // MakeSequenceEnumerator, because that is where m_PriorityChars is filled.
            m_Patterns.ForEach(p => p.Build());
        }

        /// <summary>
        /// The base term is 2 at an exact match of fValue and m_Value and falls by 1 for each unit
        /// of distance, reaching 0 at a distance of 2. It is then passed through AIUtils.Square
        /// three times. The weights are written onto the shared Pattern objects and overwritten on
        /// every call, so a weight read later reflects only the most recent selection.
        /// </summary>
        public Pattern SelectPattern(float fValue)
        {
            m_Patterns.ForEach(p =>
            {
                p.weight = AIUtils.Square(AIUtils.Square(AIUtils.Square(2.0f - Mathf.Abs(fValue - p.m_Value))));
            });
            return AIUtils.GetWeightedRandom(m_Patterns, p => p.weight);
        }

        [Serializable]
        public class Pattern
        {
            public string m_Pattern;
            public float m_Value;

            /// <summary>
            /// Scratch value written by SelectPattern; XmlIgnore keeps it out of XML serialization.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public float weight { get; set; }
            private List<char> m_PriorityChars;

            public void Build()
            {
                // Orders the distinct characters by the key -100 * CharCount + the index of the
                // first occurrence. For a pattern under 101 characters, the index can never bridge
                // the 100-point gap, so a higher CharCount always sorts first and ties keep
                // first-appearance order. Example "ABBA" with equal counts for A and B: the keys
                // differ only by index, 0 against 1, so A comes before B.
                m_PriorityChars = m_Pattern.Distinct().OrderBy(c => (-100 * StringUtils.CharCount(m_Pattern, c)) + m_Pattern.IndexOf(c)).ToList();
            }

            /// <summary>
            /// Draws one weighted piece per priority character, without replacement and in priority
            /// order, then maps every character of m_Pattern through that lookup. The result is
            /// lazy: the Select runs as the enumerator advances. Duplicate pieces in wps collapse
            /// in the HashSet, so each piece can back at most one character. Build must have run
            /// first, or m_PriorityChars is null.
            /// </summary>
            public IEnumerator<PuzzlePieceSet.WeightedPiece> MakeSequenceEnumerator(IEnumerable<PuzzlePieceSet.WeightedPiece> wps)
            {
                var lookup = new Dictionary<char, PuzzlePieceSet.WeightedPiece>();
                var wpSet = new HashSet<PuzzlePieceSet.WeightedPiece>(wps);
                for(int i = 0; i < m_PriorityChars.Count; i++)
                {
                    var wp = AIUtils.GetWeightedRandom(wpSet, w => w.m_Weight);
                    lookup[m_PriorityChars[i]] = wp;
                    // Removing the chosen piece keeps two characters from sharing one piece; once
                    // the set is empty, the loop stops and later priority characters get no lookup
                    // entry.
                    wpSet.Remove(wp);
                    if (wpSet.Count == 0)
                        break;
                }
                // GetOrDefault's result is filtered for null, so the sequence never yields a null
                // piece and may be shorter than m_Pattern.
                return m_Pattern.Select(c => AIUtils.GetOrDefault(lookup, c)).Where(wp => wp != null).GetEnumerator();
            }
        }
    }

    /////////////////////////////////////////
    //
    // Settings
    [Serializable]
    public class SplashBonus
    {
        public List<MatchThree.EMatchType> m_MatchTypes;
        public int m_NumBonuses;
        public int m_MinBonus = 1;
        public int m_MaxBonus = 3;
        public bool m_SplashAnyPieceLocation;
        public bool m_SplashAnyPieceType;
        public bool m_SkipSplashGFX;
    }

    [Serializable]
    public class SplashBonusConfig
    {
        public int m_MaxBonus;
        public int m_FalloffPerTurn;
        public bool m_NoSplashOnCascades;
        public bool m_MultiplyPowerups;
        public bool m_InstantMultiplyPowerups;
    }

    [Serializable]
    public class SplashBonusSettings
    {
        public SplashBonusConfig m_Config;
        /// <summary>
        /// Created only in Build; until then it is null.
        /// </summary>
        public Dictionary<MatchThree.EMatchType, SplashBonus> typeToBonus { get; private set;}
        public List<SplashBonus> m_MatchBonuses;
        public bool m_UsePowerupBonus;
        public SplashBonus m_PowerupBonus;
        public GameObject m_BonusPrefab;
        public GameObject m_SplashPrefab;
        public AnimationClip m_DoubleClip;

        public void Build()
        {
            // Every EMatchType value is seeded with null first, so indexing the dictionary with
            // any enum value returns a bonus or null instead of throwing KeyNotFoundException.
            typeToBonus = new Dictionary<MatchThree.EMatchType, SplashBonus>();
            var values = AIUtils.GetEnumValues<MatchThree.EMatchType>();
            foreach (var e in values)
            {
                typeToBonus[e] = null;
            }
            // Entries later in m_MatchBonuses overwrite earlier ones that list the same match
            // type. m_PowerupBonus is not placed in this map.
            foreach (var m in m_MatchBonuses)
            {
                foreach (var e in m.m_MatchTypes)
                {
                    typeToBonus[e] = m;
                }
            }           
        }
    }

    [Serializable]
    public class SwapSettings
    {
        public float m_SwapTime;
        public PieceEffect m_TouchEffect;
        public PieceEffect m_TouchHoldEffect;
        public PieceEffect m_SwapEffect;
        public int m_SwapSpins;
        public bool m_NoMovesForTap;
        public float m_SwapScale;
    }

    [Serializable]
    public class DestroyPieceSettings
    {
        public PieceEffect m_defaultDestroyPieceEffect;
    }

    [Serializable]
    public class DestroyBlockSettings
    {
        public float m_TimeBetweenBlocks;
        public float m_TimeBetweenUserBlocks;
        public float m_MergePiecesTime;
        public float m_MergePieceInvincibleTime;
        public PieceEffect m_MergePiecesEffect;
        public PieceEffect m_CreateMergedPieceEffect;
    }

    [Serializable]
    public class PowerupCreateDefinition
    {
        public PuzzlePieceMod.eTypes m_ResultPieceMod;
        /// <summary>
        /// Stays Invalid for entries whose asset data sets no result prefab.
        /// </summary>
        public CommonLevelSetRes.ePrefabTypes m_ResultPrefab = CommonLevelSetRes.ePrefabTypes.Invalid;
        public MatchThree.EMatchType m_MatchType;
    }

    [Serializable]
    public class PowerupComboDefinition
    {
        public PuzzlePieceMod.eTypes m_Piece1;
        public PuzzlePieceMod.eTypes m_Piece2;
        public PuzzlePieceMod.eTypes m_ResultPieceMod;
        /// <summary>
        /// Defaults to Invalid in the same way as the creation definition.
        /// </summary>
        public CommonLevelSetRes.ePrefabTypes m_ResultPrefab = CommonLevelSetRes.ePrefabTypes.Invalid;
    }

    [Serializable]
    public class PowerupConfig
    {
        public bool m_UseAITouchBomb;
        public bool m_UseNewTouchBomb;
        public bool m_UseNewBomb;
        public bool m_UseNewDoubleBomb;
        public bool m_UseNewFatLineClear;
        public bool m_UseNewRowPlusRow;
    }

    [Serializable]
    public class PowerupSettings
    {
        public PowerupConfig m_Config;
        public bool m_PowerupsDestroyAdjacentBlocks;
        public List<PowerupCreateDefinition> m_PowerupCreation;
        public List<PowerupComboDefinition> m_ComboCreation;
    }

    [Serializable]
    public class CascadeLimitPair
    {
        public int m_CascadeCount;
        public int m_NoMatchProbability;
        public float m_PatternValueAdjust;
    }

    [Serializable]
    public class CascadeLimit
    {
        public float m_AssistanceAdjPos;
        public float m_AssistanceAdjNeg;
        public List<CascadeLimitPair> m_LimitPairs;

        public void Evaluate(int nCascadeCount, float fAssistance)
        {
            // Assistance shifts the effective cascade count. Positive assistance lowers it by
            // m_AssistanceAdjPos per unit, and negative assistance raises it by m_AssistanceAdjNeg
            // per unit, because the negative value times a positive factor is subtracted. Example:
            // count 5, assistance -2, AdjNeg 1.5 gives 5 + round(3) = 8.
            int nCCa = nCascadeCount + Mathf.RoundToInt(fAssistance * ((fAssistance < 0.0f) ? -m_AssistanceAdjNeg : -m_AssistanceAdjPos));
            // LastOrDefault takes the last pair whose threshold the effective count meets, so
            // m_LimitPairs must be sorted ascending by m_CascadeCount to get the highest
            // applicable tier. Example: thresholds 0, 4 and 8 with an effective count of 6 pick
            // the pair at 4. When no pair qualifies, the result is probability 0 and an adjustment
            // of 0.
            var lp = m_LimitPairs.LastOrDefault(l => nCCa >= l.m_CascadeCount);
            int nNMP = (lp != null ? lp.m_NoMatchProbability : 0);
            // Once true, preventMatch stays true across calls while the chosen pair has a
            // probability above 0; it resets to false only when that probability is 0 or no pair
            // applies. At 100 or more it is forced true without a roll. Otherwise Random.Range(0,
            // 100) returns 0 to 99, so a probability of 25 succeeds on rolls 0 to 24, a 25%
            // chance.
            preventMatch = nNMP > 0 ? (preventMatch || (nNMP >= 100) || (UnityEngine.Random.Range(0, 100) < nNMP)) : false;
            patternValueAdjustment = (lp != null ? lp.m_PatternValueAdjust : 0.0f);
        }

        /// <summary>
        /// Both properties hold the outputs of the most recent Evaluate call and are kept out of
        /// XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool preventMatch { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public float patternValueAdjustment { get; private set; }
    }

    [Serializable]
    public class CascadeSettings
    {
        public CascadeLimit m_DefaultLimit;
        public int m_PostRoundUseAllPiecesCascadeLimit;
    }

    [Serializable]
    public class FillSettings
    {
        public float m_PreFillDelay;
        public bool m_FillFromSide;
        public int m_MaxConcurrentBlockBreaks;
        public float m_BreakableCleanupDelay;
        public float m_PendingPieceDelay;
        public float m_PendingPiecePostRoundDelay;

    }

    [Serializable]
    public class SpecialOrderConfig
    {
        public bool m_DisableSpecialOrder;
        public bool m_allowSuperSpecialOrder;
        public bool m_SwitchOrderCountPieces;
        public bool m_TapToActivate;
        public bool m_AlwaysAvailable;
        public bool m_TypeFromFirstMatch;
        public bool m_StartOnCascadeMatches;
        public bool m_CountInitialPieces;
        public bool m_AllowTypeChangeWhenFilled;
        public bool m_UseAISpecialOrder;
        public bool m_AllowSpecialOrderBonusPieces;
    }

    [Serializable]
    public class SpecialOrderAI
    {
        public int m_NumPiecesToSplash = 3;
        public int m_JellyWeight = 10;
        public int m_EncasedWeight = 10;
        public int m_TouchingBlockerWeight = 4;
        public int m_SpreadFrostingWeight = 10;
        public int m_RequiredPieceWeight = 10;
        public int m_CupcakeWeight = 10;
        public int m_DecorateCakeWeight = 10;
        public int m_CreatePathWeight = 10;
        public int m_CreateAdjacentPathWeight = 5;
        public int m_CreateBestPathWeight = 8;
        public int m_CreateNearBestPathWeight = 7;
        public int m_BelowEggWeight = 10;
        public int m_SameColorWeight = 5;
        public int m_NotSpecialPieceWeight = 1;
        public int m_AttractorWeight = 1;
        public int m_LayerWeight = 1;
        public int m_RandomWeight = 3;
    }

    [Serializable]
    public class SpecialOrderSettings
    {
        public int m_DefaultOrderSize;
        public List<int> m_BonusOrderSize;
        public SpecialOrderConfig m_Config;
        public SpecialOrderAI m_AI;
        public GameObject m_SpecialOrderTrayPrefab;
        public PieceEffect m_TrayIntroEffect;
        public PieceEffect m_TrayMergedEffect;
        public float m_MergePiecesTime;
        public float m_PostMergeDelay;
        public PieceEffect m_IconReadyEffect;
        public PieceEffect m_IconActivatedEffect;
        public PieceEffect m_PieceActivatedEffect;
        public float m_PreSplashDelay;
        public GameObject m_SplashPrefab;
        public PieceEffect m_PieceHitEffect;
        public float m_PreReturnDelay;
        public PieceEffect m_PieceReturnEffect;
        public float m_PostSpecialOrderDelay;
    }

    [Serializable]
    public class FrostingSettings
    {
        public bool m_SpreadFromSwappedPiece;
    }

    [Serializable]
    public class PathSettings
    {
        public int m_UnwrapSpacesAhead = 4;
        public float m_TimeBetweenHighlights = 0.035f;
        public float m_WalkTimePerBoardSpot = 0.22f;
        public float m_BetweenUnwrapsTime = 0.22f;
        public float m_WaitToSendCustomerTime = 0.5f;
        public float m_WaitForCustomerTime = 4.5f;
        public float m_StartRegenDelay = 1.0f;
        public float m_StartRegenToStartFillDelay = 0.75f;
    }

    [Serializable]
    public class BossConfig
    {
    }

    [Serializable]
    public class BossTargeting
    {
        public int m_NotEncasedScore;
        public int m_NotBlockerScore;
        public int m_SameColorScore;
        public int m_NotSpecialPieceScore;
        public int m_RandomScore;
    }

    [Serializable]
    public class BossSettings
    {
        public BossConfig m_Config;
        public BossTargeting m_Targeting;
    }

    [Serializable]
    public class HintSettings
    {
        public float m_HintDelay;
        public float m_HintDelayFTUE;
        public float m_OrderReminderDelay;
        public float m_FrostingHintDelay;
        public AnimationClip m_MainHintAnimClipLeft;
        public AnimationClip m_MainHintAnimClipRight;
        public AnimationClip m_MainHintAnimClipUp;
        public AnimationClip m_MainHintAnimClipDown;
        public AnimationClip m_SubtleHintAnimClip;
        public GameObject m_HintPrefab;
        public GameObject m_TapHintPrefab;
    }

    [Serializable]
    public class AttaboySettings
    {
        public int m_MaxPerGame;
        public int m_CascadeCount;
        public List<RequiredForCheerByObjectiveType> m_CollectiblesRequiredForCheer;

        [Serializable]
        public class RequiredForCheerByObjectiveType
        {
            public PuzzleLevel.CollectibleRequirement.CTypes m_Type;
            public int m_Required;
        }
        
        /// <summary>
        /// Only the first requirement whose type matches decides the result. A type with no entry
        /// never qualifies, and a requirement of 0 is met by any non-negative count.
        /// </summary>
        public bool EnoughCollectiblesForCheer(PuzzleLevel.CollectibleRequirement.CTypes type, int collected)
        {
            foreach (RequiredForCheerByObjectiveType requirement in m_CollectiblesRequiredForCheer)
            {
                if (requirement.m_Type == type)
                {
                    return collected >= requirement.m_Required;
                }
            }
            
            return false;
        }
    }

    /////////////////////////////////////////
    //
    // Pieces

    // PieceTypes
    [Serializable]
    public class PieceTypeSettings
    {
        public string m_Name;
        public PuzzlePiece.eMatchingPieceType m_PieceType;
        public Color m_FXColor;
        public Color m_FXColor2;
        public Color m_BorderColor = Color.blue;
    }

    // Pieces
    [Serializable]
    public class PieceSettings
    {
        public string m_Name;
        /// <summary>
        /// Defaults to none, so an entry that sets no type only matches GetSettings queries for
        /// none.
        /// </summary>
        public PuzzlePiece.eMatchingPieceType m_MatchingPieceType = PuzzlePiece.eMatchingPieceType.none;
        public GameObject m_PiecePrefab;
        public GameObject m_PieceGFX;
        public List<PuzzlePieceMod.eTypes> m_ModTypes;
        public List<GameObject> m_Layers;
        public List<GameObject> m_LayerEffects;
        public bool m_ReplaceLayerObject;
    }

    [Serializable]
    public class PieceInfo
    {
        public List<PieceTypeSettings> m_PieceTypes;
        public List<PieceSettings> m_Pieces;

        private Dictionary<CommonLevelSetRes.ePrefabTypes, PieceSettings> m_TypeToPiece;
        private Dictionary<PuzzlePiece.eMatchingPieceType, PieceTypeSettings> m_TypeToPieceType;

        /// <summary>
        /// Only the piece-type dictionary is built here. A duplicate m_PieceType in m_PieceTypes
        /// makes Add throw ArgumentException, and later entries are not indexed.
        /// </summary>
        public void Build()
        {
            m_TypeToPieceType = new Dictionary<PuzzlePiece.eMatchingPieceType, PieceTypeSettings>();
            for (int i = 0; i < m_PieceTypes.Count; ++i)
            {
                var pi = m_PieceTypes[i];
                m_TypeToPieceType.Add(pi.m_PieceType, pi);
            }
        }

        /// <summary>
        /// A linear scan that returns the first match in list order, or null when nothing matches.
        /// With NONE, the first piece of the requested type matches whatever its mod list holds.
        /// With any other mod, the piece's m_ModTypes must contain it, and a null m_ModTypes on a
        /// same-type piece would throw.
        /// </summary>
        public PieceSettings GetSettings(PuzzlePiece.eMatchingPieceType ePieceType, PuzzlePieceMod.eTypes eType)
        {
            foreach(var ps in m_Pieces)
            {
                if (ePieceType != ps.m_MatchingPieceType)
                    continue;
                if ((eType != PuzzlePieceMod.eTypes.NONE) && (!ps.m_ModTypes.Contains(eType)))
                    continue;
                return ps;
            }
            return null;
        }

        /// <summary>
        /// Returns null for a type missing from m_PieceTypes; it throws if Build has not created
        /// the dictionary.
        /// </summary>
        public PieceTypeSettings GetTypeSettings(PuzzlePiece.eMatchingPieceType ePieceType)
        {
            PieceTypeSettings pts = null;
            m_TypeToPieceType.TryGetValue(ePieceType, out pts);
            return pts;
        }

        /// <summary>
        /// The integer Random.Range excludes its maximum, so the index runs from 0 to Count-1. An
        /// empty list gives Range(0, 0), which returns 0, and the indexing then throws.
        /// </summary>
        public Color GetRandomFXColor()
        {
            int nIndex = UnityEngine.Random.Range(0, m_PieceTypes.Count);
            return m_PieceTypes[nIndex].m_FXColor;
        }
    }

    // Special Pieces
    [Serializable]
    public class SpecialPieceSettings
    {
        public string m_Name;
        public PuzzlePieceMod.eTypes m_Type;
        public PuzzlePiece.eMatchingTypes m_MatchingType;
        public bool m_DoesNotSwap;
        public bool m_DoesNotFall;
        public bool m_TapToActivate;
        public bool m_Layered;
        public bool m_BuildOnMerge;
        public bool m_BuildOnAnyHit;
        public bool m_DestroyOnlyWhenFullyBuilt;
        public bool m_NoCombos;
        public bool m_NoSpecialMerge;
        public bool m_Attractor;
        public bool m_DestroyOnAdjacentHits;
        public bool m_BlockPowerupEffects;
        public bool m_AlwaysEnqueue;
        public int m_NumLayers;
        public List<float> m_LayerScale;
        public bool m_ShowLayerCount;
        public AnimationClip m_DefaultAnimation;
        public PieceEffect m_AddLayerEffect;
    }

    [Serializable]
    public class SpecialPieceFatRowAndColumnClearInfo
    {
        public PieceEffect m_RowClearEffect;
        public PieceEffect m_ColumnClearEffect;

        public PieceEffect m_ActivateEffect;
    }

    [Serializable]
    public class SpecialPieceColorBombInfo
    {
        public float m_RadialSpeed;
        public float m_RadialDistance;
        public float m_PreDestroyWait;
        public float m_ImpactSoundDelay;
        public PieceEffect m_HitSpotEffect;
        public PieceEffect m_PopupPieceEffect;
    }

    [Serializable]
    public class SpecialPieceSuperBombInfo
    {
        public float m_TimeBetweenSplashes;
        public PieceEffect m_SprayEffect;
    }

    [Serializable]
    public class SpecialPieceInfo
    {
        public List<SpecialPieceEffects> m_Pieces;
        private Dictionary<PuzzlePieceMod.eTypes, SpecialPieceEffects> m_TypeToPiece;

        public List<SpecialPieceSettings> m_PieceSettings;
        private Dictionary<PuzzlePieceMod.eTypes, SpecialPieceSettings> m_TypeToPieceSettings;

        public AnimationClip m_hideAnimClip;

        public SpecialPieceFatRowAndColumnClearInfo m_FatRowAndColumnClear;
        public SpecialPieceColorBombInfo m_ColorBomb;
        public SpecialPieceSuperBombInfo m_SuperBomb;

        /// <summary>
        /// Both maps are rebuilt on every call. A duplicate m_Type in m_Pieces throws before the
        /// settings map is created, leaving it null or stale from an earlier call.
        /// </summary>
        public void Build()
        {
            m_TypeToPiece = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceEffects>();
            for (int i = 0; i < m_Pieces.Count; ++i)
            {
                var pi = m_Pieces[i];
                m_TypeToPiece.Add(pi.m_Type, pi);
            }
            m_TypeToPieceSettings = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceSettings>();
            for (int i = 0; i < m_PieceSettings.Count; ++i)
            {
                var pi = m_PieceSettings[i];
                m_TypeToPieceSettings.Add(pi.m_Type, pi);
            }
        }

        /// <summary>
        /// Returns null for types without an effects entry.
        /// </summary>
        public SpecialPieceEffects GetEffects(PuzzlePieceMod.eTypes eType)
        {
            SpecialPieceEffects spe = null;
            m_TypeToPiece.TryGetValue(eType, out spe);
            return spe;
        }
        /// <summary>
        /// Returns null for types without a settings entry; callers must handle that for
        /// unconfigured mods.
        /// </summary>
        public SpecialPieceSettings GetSettings(PuzzlePieceMod.eTypes eType)
        {
            SpecialPieceSettings sps = null;
            m_TypeToPieceSettings.TryGetValue(eType, out sps);
            return sps;
        }
    }

    [Serializable]
    public class BoardSettings
    {
    }
    [Serializable]
    public class LongChainBonus
    {
        public int m_MinChain;
        public int m_MinPieces;
        public GameObject m_Effect;

        /// <summary>
        /// Returns m_MinPieces for a chain of exactly m_MinChain, one more for each extra link, and
        /// 0 below the minimum. Example: with m_MinChain 5 and m_MinPieces 2, a chain of 7 gives 2
        /// + 2 = 4 and a chain of 4 gives 0.
        /// </summary>
        public int CalcPieces(int nChain)
        {
            int nOver = nChain - m_MinChain;
            return (nOver >= 0) ? (nOver + m_MinPieces) : 0;
        }
    }

    [Serializable]
    public class ChainBoost
    {
        public int m_MinChain;
        public CommonLevelSetRes.ePrefabTypes m_Prefab;
        public GameObject m_SelectChainFX;
    }

    [Serializable]
    public class Powerup
    {
        public MatchThree.EMatchType m_MatchType;
        public CommonLevelSetRes.ePrefabTypes m_Prefab;
        public GameObject m_SelectChainFX;
    }

    [Serializable]
    public class PieInfo
    {
        public GameObject m_Pie;
    }

    [Serializable]
    public class MovesLeftReward
    {
        public PuzzlePieceMod.eTypes type;
        public int weight;
        public int m_MovesLeftRequirement;
        /// <summary>
        /// The defaults of 1 and 3 apply to newly created entries only; values stored in the asset
        /// replace them.
        /// </summary>
        public int m_SecondsLeftRequirement = 1;
        public int m_MovesPerReward;
        public int m_SecondsPerReward = 3;
        public int m_LevelRequired;
        public float m_SpawnTime;
        public float m_MoveTime;
    }
}
