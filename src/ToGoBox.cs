/*
 * Shows a hit counter on a puzzle piece and counts hits on other pieces once its own piece is
 * selected. On Start the box moves the children of the piece's first animation layer under
 * m_DisplayPuzzlePieceMarker and parents itself to that layer. It then listens for selection and
 * hit-count-change events until destroyed. Selecting its piece adds a SelectionListEvent listener;
 * each hit on another piece lowers the counter, and a backout of its own piece or a reset removes
 * that listener.
 */
using UnityEngine;

public class ToGoBoxSelectionEvent : ZGameEvent
{
	public PuzzlePiece puzzlePiece
	{
		get;
		private set;
	}
	
	public ToGoBoxSelectionEvent(PuzzlePiece pp)
	{
		puzzlePiece = pp;
	}
}

public class ToGoBoxHitCountChangeEvent : ZGameEvent
{
	public PuzzlePiece puzzlePiece
	{
		get;
		private set;
	}
	
	public ToGoBoxHitCountChangeEvent(PuzzlePiece pp)
	{
		puzzlePiece = pp;
	}
}

public class ToGoBox : MonoBehaviour 
{
	public UILabel m_HitCountLabel;
	public Transform m_DisplayPuzzlePieceMarker;

	PuzzlePiece m_PuzzlePiece;
	int m_ToGoBoxRemainingHits;

	bool m_CountingHits = false;
	private ZEventBank m_EventBank = new ZEventBank();

	void Start()
	{
		if(m_DisplayPuzzlePieceMarker != null)
		{
			PuzzlePieceMod ppm = GetComponent<PuzzlePieceMod>();
			if(ppm != null)
			{
				m_PuzzlePiece = ppm.getPuzzlePiece;
				if(m_PuzzlePiece != null)
				{
					Animation anim = m_PuzzlePiece.GetAnimLayer(0);
					if(anim != null)
					{
						foreach(Transform transAnim in anim.gameObject.transform)
						{
							transAnim.SetParent(m_DisplayPuzzlePieceMarker,false);
						}
						gameObject.transform.SetParent(anim.gameObject.transform, false);
					}
				}
			}
		}
		ResetHitCount();

		m_EventBank.AddRemove
		(
		 	true,
		 	ZEventBank.Listener<ToGoBoxSelectionEvent>(OnToGoBoxSelectionEvent)
		);

		m_EventBank.AddRemove
		(
		 	true,
		 	ZEventBank.Listener<ToGoBoxHitCountChangeEvent>(OnToGoBoxHitCountChangeEvent)
		);
	}

	void OnDestroy()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Shows the count only while it is positive; at 0 or below the label is left empty.
	/// </summary>
	public void UpdateLabel()
	{
		if(m_PuzzlePiece != null)
		{
			if(m_ToGoBoxRemainingHits > 0)
			{
				UIGlobal.setLabelTextSafe(m_HitCountLabel, m_ToGoBoxRemainingHits.ToString());
			}
			else
			{
				UIGlobal.setLabelTextSafe(m_HitCountLabel, string.Empty);
			}
		}
	}	

	void m_ToGoBoxRemainingHitsListeners(bool bAdd)
	{
		m_EventBank.AddRemove
		(
			bAdd,
			ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent)
		);
	}

	void AddToGoBoxListeners()
	{
		m_ToGoBoxRemainingHitsListeners(true);
		m_CountingHits = true;
	}

	void RemoveToGoBoxListeners()
	{
		m_ToGoBoxRemainingHitsListeners(false);
		m_CountingHits = false;
	}

	void OnToGoBoxSelectionEvent(ToGoBoxSelectionEvent e)
	{
		if(e.puzzlePiece == m_PuzzlePiece)
		{
			ResetHitCount();
			AddToGoBoxListeners();
		}
	}

	void OnToGoBoxHitCountChangeEvent(ToGoBoxHitCountChangeEvent e)
	{
		// Refreshes the label only while no count is running; the piece named in the event is not
		// checked.
		if(!m_CountingHits)
		{
			ResetHitCount();
		}
	}

	void ResetHitCount()
	{
		UpdateLabel();
	}

	void OnSelectionListEvent(SelectionListEvent e)
	{
		switch(e.action)
		{
		case SelectionListEvent.eActions.hit:
			// Hits on the box's own piece do not lower the count.
			if(e.actionPiece != m_PuzzlePiece)
			{
				m_ToGoBoxRemainingHits--;
				UpdateLabel();
			}
			break;
		case SelectionListEvent.eActions.backout:
			if(e.actionPiece == m_PuzzlePiece)
			{
				RemoveToGoBoxListeners();
				ResetHitCount();
			}
			break;
		// A reset stops counting no matter which piece it names.
		case SelectionListEvent.eActions.reset:
			RemoveToGoBoxListeners();
			ResetHitCount();
			break;
		} // switch
	}
}
