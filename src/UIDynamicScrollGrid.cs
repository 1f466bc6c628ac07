/*
 * Scroll view that shows a long item list in m_Columns columns using a fixed pool of reused child
 * objects. Init creates enough children to cover the panel's visible height plus one row.
 * SetNumChildren sets the item count and bounds, then lays out the pool one frame later. Each
 * panel clip move re-lays the pool when the first visible row changes. Callers fill children
 * through OnUpdateItemEvent, which receives each active child and its item index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIDynamicScrollGrid : UIScrollView
{
	public int m_Columns = 1;
	public int m_ItemWidth;
	public int m_ItemHeight;

	private UIPanel m_Panel;
	private int m_NumChildren;
	/// <summary>
	/// -1 means no layout has been done yet, which forces the next layout pass to run even for row
	/// 0.
	/// </summary>
	private int m_FirstRowVisible = -1;
	private Bounds m_Bounds = new Bounds();
	/// <summary>
	/// Pool entries. Row is -1 while a child is unassigned or hidden.
	/// </summary>
	private List<ChildItemData> m_Children = new List<ChildItemData>();

    public event System.Action OnUpdateStart;
    public event System.Action OnUpdateEnd;
    public event System.Action<GameObject, int> OnUpdateItemEvent;

    private class ChildItemData
    {
        public int Row {get; set;}
        public int ItemIndex {get; set;}
        public Transform Transform {get; set;}
    }

    /// <summary>
    /// Returns the computed extent of the whole grid, so scrolling limits cover every item and not
    /// just the pooled children.
    /// </summary>
    public override Bounds bounds {
        get {return m_Bounds;}
    }

    /// <summary>
    /// Finds the parent panel once and hooks its clip move to the layout pass. Init may call this
    /// before Start.
    /// </summary>
    private UIPanel GetPanel()
    {
        if (m_Panel == null)
        {
            m_Panel = NGUITools.FindInParents<UIPanel>(gameObject);
            m_Panel.onClipMove = OnClipMove;
        }

        return m_Panel;
    }

	protected override void Start ()
	{
        base.Start();

        GetPanel();

        // Kept at least 1 because row counts and the layout divide by m_Columns and take
        // remainders from it.
        if (m_Columns < 1)
        {
            m_Columns = 1;
        }
	}

    public void Init(GameObject oChildPrefab)
    {
        // Visible rows plus one, so a partly scrolled row is still covered. For example, a
        // 500-high clip with 120-high items gives 4 + 1 = 5 rows, and 3 columns make 15 children.
        int RowsOnScreen = (int)(GetPanel().finalClipRegion.w / m_ItemHeight) + 1;
        int NumChildren = RowsOnScreen * m_Columns;
        for (int i = 0; i < NumChildren; ++i)
        {
            GameObject oChild = NGUITools.AddChild(gameObject, oChildPrefab);
            ChildItemData oChildData = new ChildItemData();
            oChildData.Row = -1;
            oChildData.ItemIndex = -1;
            oChildData.Transform = oChild.transform;
            m_Children.Add(oChildData);
            oChild.SetActive(false);
        }
    }

    public void SetNumChildren(int nChildren)
    {
        StartCoroutine(SetupCR(nChildren));
    }

    private IEnumerator SetupCR(int nChildren)
    {
        m_NumChildren = nChildren;
        CalculateBounds();
        ResetPosition();

        // Waits one frame after ResetPosition, then resets m_FirstRowVisible so the layout always
        // runs.
        yield return null;

        m_FirstRowVisible = -1;
        UpdateChildPositions();
    }

    private void CalculateBounds()
    {
        if (transform.childCount > 0)
        {
            // Rounds up, so 10 items in 3 columns give 4 rows.
            int Rows = m_NumChildren / m_Columns;
            if (m_NumChildren % m_Columns != 0)
            {
                ++Rows;
            }

            // The first child's widget bounds are copied to the last cell and the two are merged.
            // y is negative because rows run downward.
            float MoveX = (m_Columns - 1) * m_ItemWidth;
            float MoveY = (Rows - 1) * m_ItemHeight;

            Transform oChild = transform.GetChild(0);
            Bounds oChildBounds = NGUIMath.CalculateRelativeWidgetBounds(oChild, oChild, true);

            Bounds oDynamicBounds = new Bounds(oChildBounds.center, oChildBounds.size);
            oDynamicBounds.center += new Vector3(MoveX, -MoveY, 0f);

            m_Bounds = new Bounds(oChildBounds.center, oChildBounds.size);
            m_Bounds.Encapsulate(oDynamicBounds);
        }
    }

    void OnClipMove(UIPanel oPanel)
    {
        UpdateChildPositions();
    }

    private void UpdateChildPositions()
    {
        // The clip offset y turns negative as the list scrolls down. For example, an offset of
        // -250 with height 100 gives first row 2.
        int nFirstRowVisible = (int)(-m_Panel.clipOffset.y / m_ItemHeight);
        if (nFirstRowVisible < 0)
        {
            nFirstRowVisible = 0;
        }

        if (nFirstRowVisible != m_FirstRowVisible)
        {
            if (OnUpdateStart != null)
            {
                OnUpdateStart();
            }

            m_FirstRowVisible = nFirstRowVisible;

            int ItemIndex = m_FirstRowVisible * m_Columns;
            int Row = m_FirstRowVisible;

            float PositionX = 0f;
            float PositionY = m_FirstRowVisible * m_ItemHeight;

            int FirstChildRow = 0;
            // Starts at the pool entry already showing the new first row, so the pool is used as a
            // ring. If no entry shows it, the walk starts at entry 0.
            for (int i = 0; i < m_Children.Count; ++i)
            {
                if (m_Children[i].Row == m_FirstRowVisible)
                {
                    FirstChildRow = i;
                    break;
                }
            }

            // Places children left to right and starts a new row after every m_Columns children.
            for (int i = 0; i < transform.childCount; ++i)
            {
                int k = (FirstChildRow + i) % m_Children.Count;
                ChildItemData oChildData = m_Children[k];
                oChildData.Row = Row;

                Transform oChild = oChildData.Transform;
                oChild.localPosition = new Vector3(PositionX, -PositionY, oChild.localPosition.z);

                if ((i + 1) % m_Columns == 0)
                {
                    PositionX = 0f;
                    PositionY += m_ItemHeight;
                    ++Row;
                }
                else
                {
                    PositionX += m_ItemWidth;
                }

                // Children past the last item are hidden and get Row -1. For example, 10 items
                // with first row 2 and 3 columns gives ItemIndex 6, so only i = 0 to 3 stay
                // active.
                bool Active = (i + ItemIndex < m_NumChildren);
                NGUITools.SetActive(oChild.gameObject, Active, false);

                if (Active)
                {
                    if (OnUpdateItemEvent != null)
                    {
                        OnUpdateItemEvent(oChild.gameObject, ItemIndex + i);
                    }
                }
                else
                {
                    oChildData.Row = -1;
                }
            }

            if (OnUpdateEnd != null)
            {
                OnUpdateEnd();
            }
        }
    }
}
