/*
 * Grows a special piece through numbered layers. SetType loads the special-piece settings and the
 * layer prefab lists, SetLayersLeft turns a remaining-layer count into a starting layer and builds
 * one, and TryAddLayer swaps in the layer mesh or prefab, effect, scale and count display. Reset
 * runs on Awake and OnDisable, destroying spawned objects, clearing state and switching the
 * component off through Use(false). crPlayBulge plays the add-layer effect and returns to the
 * default animation once no other bulge is still waiting, tracked by m_AnimCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzlePieceBuildOnMerge : MonoBehaviour
{
    public Transform m_ScaleTransform;
    public Transform m_CountParent;
    public Animation m_Animation;
    public UITweener m_Tweener;

    private GameObject m_goLayer { get; set; }
    private GameObject m_goLayerEffect { get; set; }
    private PuzzlePieceSplashBonus m_LayerCount { get; set; }
    /// <summary>
    /// Number of crPlayBulge coroutines still waiting; the default animation resumes only when it
    /// drops to zero, so overlapping bulges don't cut each other off.
    /// </summary>
    private int m_AnimCount = 0;

    private PuzzlePieceMod.eTypes m_type = PuzzlePieceMod.eTypes.invalid;
    private PuzzleLevelGameRes.SpecialPieceSettings m_pieceSettings;
    
    /// <summary>
    /// Only stored and returned here, through SetBuildOnAnyHit and ShouldBuildOnAnyHit; Reset
    /// clears it.
    /// </summary>
    private bool m_buildOnAnyHit = false;

    /// <summary>
    /// Layers built so far; TryAddLayer takes layer + nCount as the new layer number and uses index
    /// number - 1 into the layer lists.
    /// </summary>
    public int layer;

    private List<GameObject> m_layerObjects;
    private List<GameObject> m_layerEffectObjects;



    void Awake()
    {
        Reset();
    }

    void OnEnable()
    {
        // A crPlayBulge stopped before its wait ends never decrements, so the count restarts at
        // zero here.
        m_AnimCount = 0;
    }

    void OnDisable()
    {
        Reset();
    }

    public void Reset()
    {
        layer = 0;
        m_AnimCount = 0;
        m_type = PuzzlePieceMod.eTypes.invalid;
        m_buildOnAnyHit = false;

        if (m_goLayer != null)
        {
            ZDestroy.Destroy(m_goLayer, 0F, true);
            m_goLayer = null;
        }
        if (m_goLayerEffect != null)
        {
            ZDestroy.Destroy(m_goLayerEffect, 0F, true);
            m_goLayerEffect = null;
        }
        if (m_LayerCount != null)
        {
            ZDestroy.Destroy(m_LayerCount.gameObject, 0F, true);
            m_LayerCount = null;
        }

        if (m_Animation != null)
        {
            // Poses the piece at the start of the idle clip at once: time 0 plus Sample() applies
            // that frame during this call rather than at the next animation update.
            m_Animation.Play("build_on_merge_idle");
            AnimationState anim = m_Animation["build_on_merge_idle"];
            if (anim != null)
            {
                anim.time = 0.0f;
                anim.speed = -1;
            }
            m_Animation.Sample();
            m_pieceSettings = null;
            m_layerObjects = null;
            m_layerEffectObjects = null;
        }
        if(m_Tweener != null)
        {
            m_Tweener.ResetToBeginning();
        }

        // Disables this component, its Animation and its tweener until Use(true).
        Use(false);
    }

    public void Use(bool bUse)
    {
        if (bUse)
        {
            enabled = true;
            if (m_Animation)
            {
                m_Animation.enabled = true;
            }
            if (m_Tweener)
            {
                m_Tweener.enabled = true;
            }
        }
        else
        {
            enabled = false;
            if (m_Animation)
            {
                m_Animation.enabled = false;
            }
            if (m_Tweener)
            {
                m_Tweener.enabled = false;
            }
        }
    }


    /// <summary>
    /// True, meaning the piece may be destroyed, when there are no settings or they don't require a
    /// full build; otherwise only once layer reaches m_NumLayers.
    /// </summary>
    public bool Full()
    {
        if (m_pieceSettings == null)
            return true;

        if (!m_pieceSettings.m_DestroyOnlyWhenFullyBuilt)
            return true;

        int l = m_pieceSettings.m_NumLayers;
        return (layer >= l);
    }

    /// <summary>
    /// Call before SetLayersLeft or TryAddLayer, which read the type, settings and layer lists set
    /// here.
    /// </summary>
    public void SetType(PuzzlePieceMod.eTypes type)
    {
        m_type = type;
        m_pieceSettings = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(m_type);

        PuzzlePiece pp = GetComponent<PuzzlePiece>();
        if (pp != null && pp.pieceSettings != null)
        {
            // Layer prefabs come from the PuzzlePiece's own piece settings; both lists stay null
            // if it has none.
            m_layerObjects = pp.pieceSettings.m_Layers;
            m_layerEffectObjects = pp.pieceSettings.m_LayerEffects;
        }

        if(m_Animation != null && m_pieceSettings != null && m_pieceSettings.m_DefaultAnimation != null)
        {
            m_Animation.Play(m_pieceSettings.m_DefaultAnimation.name);
        }
    }

    public void SetBuildOnAnyHit(bool bBuildOnHit)
    {
        m_buildOnAnyHit = bBuildOnHit;
    }

    public bool ShouldBuildOnAnyHit()
    {
        return m_buildOnAnyHit;
    }


    /// <summary>
    /// With 4 layer prefabs and nLayersLeft 3, layer becomes 1 and TryAddLayer(1) builds layer 2
    /// (prefab index 1); 0 or less counts as all 4 left, giving layer 0 then 1. TouchAIBomb and
    /// pieces without layer prefabs use nLayersLeft - 1 clamped at zero, so 3 gives layer 2 then 3.
    /// </summary>
    public void SetLayersLeft(int nLayersLeft)
    {
        if (m_type == PuzzlePieceMod.eTypes.TouchAIBomb)
        {
            layer = Mathf.Max(nLayersLeft - 1, 0);
        }
        else if (m_layerObjects != null)
        {
            if (nLayersLeft <= 0)
                nLayersLeft = m_layerObjects.Count;
            layer = m_layerObjects.Count - nLayersLeft;
        }
        else
        {
            layer = Mathf.Max(nLayersLeft - 1, 0);
        }

        // Without settings nothing is built and layer keeps the value set above.
        if (m_pieceSettings != null)
            TryAddLayer(1);
    }


    public bool HasLayers()
    {
        return (m_pieceSettings != null && m_pieceSettings.m_NumLayers > 0);
    }

    /// <summary>
    /// Returns false and changes nothing when there are no layers or layer + nCount passes
    /// m_NumLayers; with 5 layers and layer 5, TryAddLayer(1) fails.
    /// </summary>
    public bool TryAddLayer(int nCount)
    {
        if (!HasLayers())
            return false;

        int numLayers = m_pieceSettings.m_NumLayers;
        int nLayer = layer;
        nLayer += nCount;

        if (nLayer > numLayers)
            return false;

        if (m_type == PuzzlePieceMod.eTypes.TouchAIBomb)
        {
            if (nLayer >= 11) // 11 to build 10 layers
            {
                GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.HighTubeCount);
            }            
        }


        // The old layer object and effect go before new ones are built, so at most one of each is
        // attached.
        if (m_goLayer != null)
        {
            ZDestroy.Destroy(m_goLayer, 0F, true);
            m_goLayer = null;
        }
        if (m_goLayerEffect != null)
        {
            ZDestroy.Destroy(m_goLayerEffect, 0F, true);
            m_goLayerEffect = null;
        }




        PuzzlePiece pp = GetComponent<PuzzlePiece>();

        // The bulge reads m_pieceSettings.m_AddLayerEffect, and only starts when there is an
        // Animation to drive.
        if(m_Animation != null)
        {
            StartCoroutine(crPlayBulge(pp));
        }


        List<GameObject> layerObjects = m_layerObjects;
        // Layer number 1 uses the first prefab; when the list is shorter than the layer number, no
        // new layer object is shown.
        if (layerObjects != null && layerObjects.Count > nLayer - 1)
        {
            // With ReplacePieceMesh the piece's own mesh is swapped and m_goLayer stays null;
            // otherwise the prefab is built as a child of the piece.
            ReplacePieceMesh rpm = pp.GetComponent<ReplacePieceMesh>();
            if(rpm != null)
                rpm.ReplaceMesh(layerObjects[nLayer - 1]);   
            else
                m_goLayer = Prefabber.Build(layerObjects[nLayer - 1], pp.transform, true);
        }

        List<GameObject> layerEffectObjects = m_layerEffectObjects;
        if (layerEffectObjects != null && layerEffectObjects.Count > nLayer - 1)
        {
            m_goLayerEffect = Prefabber.Build(layerEffectObjects[nLayer - 1], pp.transform, true);
        }

        // Only m_ScaleTransform is scaled; a missing entry keeps the previous scale.
        List<float> layerScales = m_pieceSettings.m_LayerScale;
        if(layerScales != null && layerScales.Count > nLayer - 1)
        {
            float fScale = layerScales[nLayer - 1];
            m_ScaleTransform.localScale = Vector3.one * fScale;
        }

        bool bShowCount = m_pieceSettings.m_ShowLayerCount;
        // The count display is built once from the splash-bonus prefab, under m_CountParent or
        // this transform, then reused for later layers.
        if (bShowCount && m_LayerCount == null)
        {
            Transform parent = (m_CountParent != null) ? m_CountParent.transform : transform;
            GameObject prefab = Puzzle.get.puzzleLevelGameRes.m_SplashBonusSettings.m_BonusPrefab;
            m_LayerCount = Prefabber.Build(prefab, parent, true).GetComponent<PuzzlePieceSplashBonus>();
        
            m_LayerCount.Add(Color.white);
        }
        if (m_LayerCount != null)
        {
            // Shows nLayer - 1, so building layer 3 displays 2.
            m_LayerCount.SetBonus(nLayer - 1);
        }

        layer = nLayer;
        return true;
    }

    /// <summary>
    /// Plays the add-layer effect, waits its animDuration, then resumes the default animation only
    /// if no later bulge is pending; m_pieceSettings is checked again because Reset can clear it
    /// during the wait.
    /// </summary>
    IEnumerator crPlayBulge(PuzzlePiece pp)
    {
        m_pieceSettings.m_AddLayerEffect.PlayPieceEffect(pp, null, m_Animation, null);
        m_AnimCount++;
        yield return new WaitForSeconds(m_pieceSettings.m_AddLayerEffect.animDuration);
        m_AnimCount--;

        if (m_pieceSettings != null && m_AnimCount <= 0 && m_Animation != null && m_pieceSettings != null && m_pieceSettings.m_DefaultAnimation != null)
        {
            m_Animation.Play(m_pieceSettings.m_DefaultAnimation.name);
        }
    }
}
