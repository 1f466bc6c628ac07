using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Like FTUEFocusable, for plain renderers: while an FTUE dim leaves one of m_Types lit, the
/// renderers under this object draw on the "undimmed" sorting layer.
/// </summary>
public class FTUEFocusableRenderer : MonoBehaviour
{
	public List<FTUEFocusable.FTUEDimType> m_Types;

	private Dictionary<Renderer, string> m_OldLayers = new Dictionary<Renderer, string>();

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
		if (m_Types == null)
			return;
		foreach (FTUEFocusable.FTUEDimType type in m_Types)
		{
			if (type == FTUEFocusable.FTUEDimType.NeverDim || e.m_UndimmedTypes.Contains(type))
			{
				foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
				{
					if (!m_OldLayers.ContainsKey(r))
						m_OldLayers[r] = r.sortingLayerName;
					r.sortingLayerName = "undimmed";
				}
				break;
			}
		}
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		foreach (KeyValuePair<Renderer, string> kv in m_OldLayers)
		{
			if (kv.Key != null)
				kv.Key.sortingLayerName = kv.Value;
		}
		m_OldLayers.Clear();
	}
}
