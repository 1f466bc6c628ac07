/*
 * Moves the object 2 units forward on local z while a matching FTUE dim is active and back when
 * the dim count returns to zero. Disabling ends a dim so the offset is undone.
 */
using UnityEngine;
using System.Collections.Generic;

public class FTUEFocusableMove : MonoBehaviour
{
	public List<FTUEFocusable.FTUEDimType> m_Types;

	private int m_DimCount;

	private void OnEnable()
	{
		ZEventSystem.AddListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.AddListener<FTUEDimEnd>(OnFTUEDimEnd);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.RemoveListener<FTUEDimEnd>(OnFTUEDimEnd);
		OnFTUEDimEnd(new FTUEDimEnd());
	}

	public void OnFTUEDimEvent(FTUEDimEvent e)
	{
		foreach(FTUEFocusable.FTUEDimType type in m_Types)
		{
			if(type == FTUEFocusable.FTUEDimType.NeverDim || e.m_UndimmedTypes.Contains(type))
			{
				// Counts once per event, matching the single decrement of each end.
				m_DimCount++;
				if (m_DimCount == 1)
				{
					transform.localPosition += new Vector3(0, 0, 2f);
				}
				break;
			}
		}
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		// Ends also arrive for dims that did not match: from 0 the count goes to -1, no move
		// happens, and it is reset to 0.
		m_DimCount--;
		if (m_DimCount == 0)
		{
			transform.localPosition -= new Vector3(0, 0, 2f);
		}
		if (m_DimCount < 0)
			m_DimCount = 0;
	}
}
