/*
 * Defines the FTUE dim start and end events, plus a canvas component that stays visible above the
 * dim. When a dim starts and any of the component's types is NeverDim or listed in the event, the
 * canvas overrides sorting on the undimmed layer. An end, or disabling the component, turns the
 * override off.
 */
using UnityEngine;
using System.Collections.Generic;

public class FTUEDimEvent : ZGameEvent
{
	public List<FTUEFocusable.FTUEDimType> m_UndimmedTypes;
	/// <summary>
	/// When true, Environment uses the lighter overlay color.
	/// </summary>
	public bool m_LessDim = false;

	public FTUEDimEvent(List<FTUEFocusable.FTUEDimType> undimmedTypes, bool lessDim = false)
	{
		m_UndimmedTypes = undimmedTypes;
		m_LessDim = lessDim;
	}
}

public class FTUEDimEnd : ZGameEvent
{
}

[RequireComponent(typeof(Canvas))]
public class FTUEFocusable : MonoBehaviour
{
	public enum FTUEDimType
	{
		/// <summary>
		/// Marks an object that is raised by every dim, whatever the event lists.
		/// </summary>
		NeverDim = -1,
		SpatulaButton,
		HammerButton,
		Board,
		UpTop,
		PuzzleBackdrop,
		FirstCustomer,
		SecondCustomer,
		PowerupAnimProp,
		Customer
	}

	public List<FTUEDimType> m_Types;

	private Canvas m_SubCanvas;

	private void Awake()
	{
		m_SubCanvas = GetComponent<Canvas>();
	}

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
		foreach(FTUEDimType type in m_Types)
		{
			if(type == FTUEDimType.NeverDim || e.m_UndimmedTypes.Contains(type))
			{
				m_SubCanvas.overrideSorting = true;
				m_SubCanvas.sortingLayerName = "undimmed";
				break;
			}
		}
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		m_SubCanvas.overrideSorting = false;
	}
}
