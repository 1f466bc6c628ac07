/*
 * Runs a multi-layer cake on the puzzle board: it covers a rectangle of board cells and is
 * decorated one layer at a time. Each covered cell records how many layers it has received.
 * Decorate advances a cell only up to the current layer, and once every cell passes that layer on
 * an unblocked board, the layer counter advances and an animation starts. The animation's
 * callbacks then score the layer and either re-enable decorating or fly the cake to the HUD and
 * destroy it. BuildAll picks a prefab by aspect ratio and calls Setup, which must run before the
 * other methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cake : MonoBehaviour
{
    [System.Serializable]
    public class DecorationRow
    {
        public List<GameObject> m_CellDecoration;
    }

    [System.Serializable]
    public class DecorationLevel
    {
        public GameObject m_Frosted;
        public MeshRenderer m_CakeRenderer;
        public PieceEffect m_DecorateEffect;
        public PieceEffect m_LayerCompleteRiseEffect;
        public PieceEffect m_LayerCompleteImpactEffect;

        public List<DecorationRow> m_DecorationRows;
    }

    private CRPair m_crTopLeft;
    private CRPair m_crBottomRight;
    private int m_nWidth;
    private int m_nHeight;

    /// <summary>
    /// Per-cell count of decorated layers, indexed through WorldToLocal and CalcIndexLocal.
    /// </summary>
    private int[] m_decorationLevel;
    /// <summary>
    /// Index of the layer currently being decorated; equal to the number of levels once complete.
    /// </summary>
    private int m_nCurrDecorationLevel;

    /// <summary>
    /// True when the cake is wider than tall; the model is then rotated and local coordinates are
    /// swapped.
    /// </summary>
    bool m_bHorizontal;

    /// <summary>
    /// While set, decorating is ignored and IsBlocked reports true.
    /// </summary>
    bool m_bAnimatingToNextLayer;

    public string m_animIntroTrigger;
    public string m_animLayerParam;
    public string m_animAddLayerTrigger;

    public List<DecorationLevel> m_decorationLevels;

    public PieceEffect m_DecorationCompleteEffect;

    bool m_bFinished;

    private Vector3 m_LocalEulerAngles;
    public CRBlock m_pCRBLocation { get; private set; }

    private int numDecorationLevels
    {
        get { return m_decorationLevels.Count; }
    }
    public void Setup(PuzzleLevel.CakeData cakeData)
    {
        m_bFinished = false;

        m_crTopLeft = new CRPair(cakeData.m_TopLeft);
        m_crBottomRight = new CRPair(cakeData.m_BottomRight);

        // Corners are inclusive. For example, top-left (row 2, col 1) and bottom-right (row 3, col
        // 5) give width 5 and height 2, making the cake horizontal.
        m_nWidth = m_crBottomRight.col - m_crTopLeft.col + 1;
        m_nHeight = m_crBottomRight.row - m_crTopLeft.row + 1;

        m_pCRBLocation = new CRBlock(new CRPair[] { m_crTopLeft, m_crBottomRight });

        Vector3 topLeft = Puzzle.get.GetBoardSpot(m_crTopLeft).localPosition;
        Vector3 bottomRight = Puzzle.get.GetBoardSpot(m_crBottomRight).localPosition;
        float z = transform.localPosition.z;

        Vector3 middle = (topLeft + bottomRight) / 2.0f;
        middle.z = z;

        transform.localPosition = middle;

        m_bHorizontal = m_nWidth > m_nHeight;
        
        if ( m_bHorizontal )
        {
            // Only horizontal cakes store their angles here; UnmuteRotation returns to them.
            transform.localRotation = Quaternion.AngleAxis(-90.0f, new Vector3(0, 0, 1));
            m_LocalEulerAngles = transform.localEulerAngles;
        }

        int nArraySize = m_nWidth * m_nHeight;
        m_decorationLevel = new int[nArraySize];
        
        m_nCurrDecorationLevel = cakeData.m_InitialDecorationLevel;

        // Pre-decorates every layer below the initial level and sets the level of each touched
        // cell to the initial level.
        for ( int layer = 0; layer < m_nCurrDecorationLevel; layer++ )
        {
            DecorationLevel pDecorLevel = m_decorationLevels[layer];

            int nRows = pDecorLevel.m_DecorationRows.Count;
            for( int row = 0; row < nRows; row++ )
            {
                int nCols = pDecorLevel.m_DecorationRows[row].m_CellDecoration.Count;
                for ( int col = 0; col < nCols; col++ )
                {
                    // The stride is the row length of this layer's decoration grid.
                    int index =  row * nCols + col;
                   
                    GameObject pCellDecoration = pDecorLevel.m_DecorationRows[row].m_CellDecoration[col];
                    pCellDecoration.SetActive(true);
                    m_decorationLevel[index] = m_nCurrDecorationLevel;
                }
            }
        }

        ShowEdgeFrosting();

        Animator anim = GetComponent<Animator>();
        anim.SetInteger(m_animLayerParam, m_nCurrDecorationLevel);
        anim.SetTrigger(m_animIntroTrigger);
    }
    public bool IsAnimating()
    {
        return m_bAnimatingToNextLayer;
    }

    /// <summary>
    /// Returns true when the spot counts as done for now: decoration complete, mid-animation, an
    /// index outside the grid, or the cell already past the current layer. Cells off the cake
    /// return false.
    /// </summary>
    public bool IsSpotDecorated(CRPair crLoc)
    {
        if (!IsOnCake(crLoc))
        {
            //Allow if not on cake.
            return false;
        }

        if (m_nCurrDecorationLevel >= numDecorationLevels)
        {
            //Allow if decor complete.
            return true;
        }

        if (m_bAnimatingToNextLayer)
        {
            //Allow if animating.
            return true;
        }

        CRPair crLocal = WorldToLocal(crLoc);

        int nIndex = CalcIndexLocal(crLocal);
        if ( nIndex < 0 || nIndex >= m_decorationLevel.Length )
        {
            //Allow
            return true;
        }

        int nSpotLevel = m_decorationLevel[nIndex];
        if( nSpotLevel > m_nCurrDecorationLevel )
        {
            return true;
        }
        return false;
    }
    public void Expose(CRPair crLoc)
    {
        if (IsFullyDecorated() && !m_bFinished)
        {
            StartCoroutine(crFinish());
        }
    }
    /// <summary>
    /// Advances one cell by a single layer, but only if it has not passed the current layer. It
    /// then checks whether the whole current layer is finished, advancing the layer counter and
    /// either finishing the cake or starting the add-layer animation.
    /// </summary>
    public void Decorate( CRPair crLoc )
    {
        if (m_nCurrDecorationLevel >= numDecorationLevels)
        {
            return;
        }

        if (m_bAnimatingToNextLayer)
        {
            return;
        }

        if (!IsOnCake(crLoc))
        {
            return;
        }

        CRPair crLocal = WorldToLocal(crLoc);
        int nIndex = CalcIndexLocal(crLocal);
        if ( nIndex < 0 || nIndex >= m_decorationLevel.Length )
        {
            return;
        }
        int nSpotLevel = m_decorationLevel[nIndex];
        // A cell already past the current layer is left alone, but the layer-finished check below
        // still runs.
        if (nSpotLevel <= m_nCurrDecorationLevel)
        {
            DecorationLevel pDecorLevel = m_decorationLevels[nSpotLevel];
            GameObject pCellDecoration = pDecorLevel.m_DecorationRows[crLocal.row].m_CellDecoration[crLocal.col];
            pDecorLevel.m_DecorateEffect.PlayGameObjectEffect(pCellDecoration, Color.white, null);
            
            nSpotLevel++;
            m_decorationLevel[nIndex] = nSpotLevel;

            if (pCellDecoration != null)
            {
                pCellDecoration.SetActive(true);
            }
        }

        // This also returns false while the board is blocked, so completing the layer waits for a
        // later call.
        if (IsLevelFinished(m_nCurrDecorationLevel))
        {
            DecorationLevel pDecorLevel = m_decorationLevels[m_nCurrDecorationLevel];
            m_nCurrDecorationLevel++;
            ShowEdgeFrosting();

            if (IsFullyDecorated() && !m_bFinished)
            {
                StartCoroutine(crFinish());
                return;
            }

            // Scoring happens in Anim_NewLayerInPlace, once the animation places the layer.
            allowScoring = true;
            pDecorLevel.m_LayerCompleteRiseEffect.PlayGameObjectEffect(gameObject, Color.white, null);
            m_bAnimatingToNextLayer = true;
            Animator anim = GetComponent<Animator>();
            anim.SetInteger(m_animLayerParam, m_nCurrDecorationLevel);
            anim.SetTrigger(m_animAddLayerTrigger);
        }
    }

    IEnumerator AddLayer()
    {
        return null;
    }

    IEnumerator crFinish()
    {
        m_bFinished = true;
        m_DecorationCompleteEffect.PlayGameObjectEffect(gameObject, Color.white, null);

        Animator animator = GetComponent<Animator>();
        animator.SetTrigger("Finish");

        ZEventSystem.Raise(new CakeEvent(CakeEvent.eActions.finish));

        yield break;
    }
    /// <summary>
    /// Plays the impact effect of the layer that was just completed, which is one below the current
    /// counter.
    /// </summary>
    public void Anim_Impact()
    {
        DecorationLevel prevLevel = m_decorationLevels[m_nCurrDecorationLevel - 1];
        prevLevel.m_LayerCompleteImpactEffect.PlayGameObjectEffect(gameObject, Color.white, null);
    }
    bool allowScoring = false;

    bool m_AllowMute = false;
    /// <summary>
    /// Scores the layer when scoring is enabled. It then destroys the cake if it is fully
    /// decorated, or hides the edge frosting and clears the animating flag so decorating can
    /// continue.
    /// </summary>
    public void Anim_NewLayerInPlace()
    {
        if ( allowScoring==true )
        {
            int layerblockid = Puzzle.get.m_ScoreHandler.getID();
            Puzzle.get.m_ScoreHandler.addScore(ScoreRes.Get.m_CakeCollect, layerblockid);
            Puzzle.get.m_ScoreHandler.flushScore(layerblockid, gameObject.transform.position);
        }
        
        if ( IsFullyDecorated())
        {
            StartCoroutine(crDestroy());
        }
        else
        {
            HideEdgeFrosting();
            m_bAnimatingToNextLayer = false;
        }
    }

    /// <summary>
    /// Waits for the cake to fly to the counter prop in the HUD, then destroys it and asks the
    /// puzzle view to process.
    /// </summary>
    IEnumerator crDestroy()
    {
    
        zAudioController.Play("SpecialOrderCompleteCollect");
		yield return StartCoroutine(UIGlobal.instance.crAnimateToTarget(new AnimateToTargetEvent(gameObject, gameObject.transform, Environment.get.m_CounterProp, UIGlobal.instance.m_PrimaryUIPanel.transform, AnimateToTargetEvent.eAnimType.PuzzleToHUDAB, false)));

        m_bAnimatingToNextLayer = false;
        ZDestroy.Destroy(gameObject);
        
        ZEventSystem.Raise(new PuzzleViewEvent(PuzzleViewEvent.actions.process));
    }
    private bool IsFullyDecorated()
    {
        return IsLevelFinished(numDecorationLevels - 1);
    }

    /// <summary>
    /// True only if the board under the cake is unblocked and every cell's count exceeds the given
    /// layer index.
    /// </summary>
    private bool IsLevelFinished(int nDecorationLevel)
    {
        if ( IsBlocked() )
        {
            return false;
        }
        for (int index = 0; index < m_decorationLevel.Length; index++)
        {
            if (m_decorationLevel[index] <= nDecorationLevel)
            {
                return false;
            }
        }

        // Each successful check allows the next MuteRotation to run once.
        m_AllowMute = true;
    
        return true;
    }

    /// <summary>
    /// Blocked while animating, or while any covered spot is blocked, has jelly or is encased.
    /// </summary>
    bool IsBlocked()
    {
        if (m_bAnimatingToNextLayer)
        {
            return true;
        }
        CRPair cr = new CRPair();
        for (cr.row = m_crTopLeft.row; cr.row <= m_crBottomRight.row; cr.row++)
        {
            for (cr.col = m_crTopLeft.col; cr.col <= m_crBottomRight.col; cr.col++)
            {
                BoardSpot spot = Puzzle.get.GetBoardSpotFast(cr);
                if (spot.blocked || spot.hasJelly || spot.encased)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsOnCake(CRPair cr)
    {
        return (
               cr.col >= m_crTopLeft.col
            && cr.col <= m_crBottomRight.col
            && cr.row >= m_crTopLeft.row
            && cr.row <= m_crBottomRight.row
            );
    }

    /// <summary>
    /// For horizontal cakes the offset is rotated. For example, with height 2 the offset (row 1,
    /// col 3) becomes local (row 3, col 0).
    /// </summary>
    private CRPair WorldToLocal(CRPair crWorld)
    {
        CRPair crLocal = crWorld - m_crTopLeft;
        if (m_bHorizontal)
        {
            int tmp = crLocal.row;
            crLocal.row = crLocal.col;
            crLocal.col = -tmp;
            crLocal.col += m_nHeight - 1;
        }
        return crLocal;
    }

    private int CalcIndexWorld(CRPair crWorld)
    {
        CRPair crLocal = WorldToLocal(crWorld);
        return CalcIndexLocal(crLocal);
    }

    /// <summary>
    /// Horizontal cakes use the height as the row stride, so local (row 3, col 0) maps to index 6
    /// of 10.
    /// </summary>
    private int CalcIndexLocal(CRPair crLocal)
    {
        int nIndex = 0;
        if (m_bHorizontal)
        {
            nIndex = crLocal.col + crLocal.row * m_nHeight;
        }
        else
        {
            nIndex = crLocal.col + crLocal.row * m_nWidth;
        }
        return nIndex;
    }

    private int CalcIndexLocal(int nCol, int nRow)
    {
        int nIndex = 0;
        if (m_bHorizontal)
        {
            nIndex = nCol + nRow * m_nHeight;
        }
        else
        {
            nIndex = nCol + nRow * m_nWidth;
        }
        return nIndex;
    }

    /// <summary>
    /// Null or empty input gives an empty list. Prefabs are matched by aspect ratio, ignoring
    /// orientation, so a 5x2 area matches a 2x5 or 5x2 cake info; when several match, the last one
    /// wins.
    /// </summary>
    public static List<Cake> BuildAll(List<PuzzleLevel.CakeData> cakeDataList)
    {
        List<Cake> pCakeList = new List<Cake>();
        if (cakeDataList == null || cakeDataList.Count == 0)
        {
            return pCakeList;
        }

        ObjectiveDecorateRes pCakeRes = ObjectiveResManager.instance.GetLoadedObjectiveRes(PuzzleLevel.CollectibleRequirement.CTypes.Decorate.ToString()) as ObjectiveDecorateRes;
        List<ObjectiveDecorateRes.CakeInfo> cakeInfoList = pCakeRes.m_Cakes;

        foreach (PuzzleLevel.CakeData cakeData in cakeDataList)
        {
            CRPair crTopLeft = new CRPair(cakeData.m_TopLeft);
            CRPair crBottomRight = new CRPair(cakeData.m_BottomRight);

            int nWidth = crBottomRight.col - crTopLeft.col + 1;
            int nHeight = crBottomRight.row - crTopLeft.row + 1;

            int nBigger = Mathf.Max(nWidth, nHeight);
            int nSmaller = Mathf.Min(nWidth, nHeight);
            float nRatio = (float)nBigger / (float)nSmaller;

            GameObject pPrefab = null;
            foreach ( ObjectiveDecorateRes.CakeInfo cakeInfo in cakeInfoList)
            {
                int nInfoBigger = Mathf.Max(cakeInfo.m_Width, cakeInfo.m_Height);
                int nInfoSmaller = Mathf.Min(cakeInfo.m_Width, cakeInfo.m_Height);
                float nRatioInfo = (float)nInfoBigger / (float)nInfoSmaller;

                if ( Mathf.Approximately(nRatio,nRatioInfo))
                {
                    pPrefab = cakeInfo.m_CakeLevels[0];
                }
            }

            GameObject pInstance = Prefabber.Build(pPrefab, Puzzle.get.transform);
            
            Cake cake = pInstance.GetComponent<Cake>();
            cake.Setup(cakeData);
            pCakeList.Add(cake);
        }

        return pCakeList;
    }

    /// <summary>
    /// Tweens the rotation to zero over half a second, only once after each successful
    /// layer-finished check.
    /// </summary>
    public void MuteRotation()
    {
        if (m_AllowMute == true)
        {
            Hashtable hash = iTween.Hash("rotation", Vector3.zero, "time", .5f, "easeType", "easeInOutQuad");
            iTween.RotateTo(gameObject, hash);
            m_AllowMute = false;
        }
    }

    public void UnmuteRotation()
    {
        Hashtable hash = iTween.Hash("rotation", m_LocalEulerAngles, "time", .5f, "easeType", "easeInOutQuad");
        iTween.RotateTo(gameObject, hash);
    }

    /// <summary>
    /// Shows frosting for every layer below the current one; HideEdgeFrosting clears all of them.
    /// </summary>
    private void ShowEdgeFrosting()
    {
        for(int layerIndex = 0; layerIndex < m_nCurrDecorationLevel; layerIndex ++ )
        {
            DecorationLevel pDecorLevel = m_decorationLevels[layerIndex];

            pDecorLevel.m_Frosted.SetActive(true);
        }
    }

    private void HideEdgeFrosting()
    {
        foreach (DecorationLevel pDecorLevel in m_decorationLevels)
        {
            pDecorLevel.m_Frosted.SetActive(false);
        }
    }
}
