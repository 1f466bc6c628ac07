using UnityEngine;

/// <summary>
/// The grid of characters in a scrolling panel; the one nearest the panel's centre is the one
/// selected. A drag across it scrolls it by the finger's move, then it centres the nearest child
/// and repositions.
/// </summary>
public class UICharacterSelectGrid : UIGrid
{
	private Vector2 m_vDragStart;
	private Vector2 m_vDragEnd;
	private bool m_bDragging;

	void OnEnable()
	{
		ZEventSystem.AddListener<InputMoveEvent>(OnInputMoveEvent);
		ZEventSystem.AddListener<InputStopEvent>(OnInputStopEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<InputMoveEvent>(OnInputMoveEvent);
		ZEventSystem.RemoveListener<InputStopEvent>(OnInputStopEvent);
	}

	void OnInputMoveEvent(InputMoveEvent e)
	{
		if (e.posTime == null)
			return;
		if (!m_bDragging)
		{
			m_bDragging = true;
			m_vDragStart = e.posTime.m_vPos;
		}
		m_vDragEnd = e.posTime.m_vPos;
	}

	void OnInputStopEvent(InputStopEvent e)
	{
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		if (!m_bDragging || cam == null)
			return;
		m_bDragging = false;
		// The row follows the finger horizontally, then the child nearest the centre is put on it.
		transform.position += new Vector3((cam.ScreenToWorldPoint(m_vDragEnd) - cam.ScreenToWorldPoint(m_vDragStart)).x, 0f, 0f);
		GameObject goCenter = GetCenterMostChild();
		if (goCenter != null)
			transform.position += new Vector3(GetCenter().x - goCenter.transform.position.x, 0f, 0f);
		Reposition();
	}

	/// <summary>
	/// The centre of the clipping panel in world space, or the grid's own position with no panel.
	/// </summary>
	Vector3 GetCenter()
	{
		Vector3 vCenter = transform.position;
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel != null)
		{
			Vector4 clip = panel.finalClipRegion;
			vCenter = panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0.0f));
		}
		return vCenter;
	}

	/// <summary>
	/// The active child nearest the centre of the clipping panel, or null.
	/// </summary>
	public GameObject GetCenterMostChild()
	{
		Vector3 vCenter = GetCenter();
		GameObject goBest = null;
		float fBest = float.MaxValue;
		foreach (Transform child in GetChildList())
		{
			if (!child.gameObject.activeInHierarchy)
				continue;
			float fDist = (child.position - vCenter).sqrMagnitude;
			if (fDist < fBest)
			{
				fBest = fDist;
				goBest = child.gameObject;
			}
		}
		return goBest;
	}
}
