/*
 * Moves an NGUI panel onto the undimmed sorting layer while a matching FTUE dim runs, and puts
 * back its earlier layer when the dim ends.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class FTUEFocusableNGUI : MonoBehaviour
{
	public List<FTUEFocusable.FTUEDimType> m_Types;

	private UIPanel m_Panel;
	private string m_OldSortingLayerID;

	private void OnEnable()
	{
		ZEventSystem.AddListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.AddListener<FTUEDimEnd>(OnFTUEDimEnd);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.RemoveListener<FTUEDimEnd>(OnFTUEDimEnd);
	}

	public void OnFTUEDimEvent(FTUEDimEvent e)
	{
		// The panel is looked up on the first dim, so an end that arrives before any dim does
		// nothing.
		if (m_Panel == null)
		{
			m_Panel = GetComponent<UIPanel>();
			m_OldSortingLayerID = m_Panel.sortingLayerID;
		}
		foreach(FTUEFocusable.FTUEDimType type in m_Types)
		{
			if(type == FTUEFocusable.FTUEDimType.NeverDim || e.m_UndimmedTypes.Contains(type))
			{
				if (m_Panel != null)
				{
					// Captured only while not already raised, so a second dim before its end
					// keeps the layer to restore.
					if (m_Panel.sortingLayerID != "undimmed")
						m_OldSortingLayerID = m_Panel.sortingLayerID;
					m_Panel.sortingLayerID = "undimmed";
				}
				break;
			}
		}
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		if (m_Panel == null)
			return;
		// Runs on every end, including ends for dims that did not match, and each time sets the
		// panel back to the stored layer.
		m_Panel.sortingLayerID = m_OldSortingLayerID;
	}
}
