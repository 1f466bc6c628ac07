using UnityEngine;

/// <summary>
/// Sets the render queue of this object's renderers (and its children's, with
/// m_UpdateChildRenderers) so 3D parts draw in the right order among the UI: m_RenderQueue alone,
/// or m_RenderQueue places after m_RelativeToWidget (NGUI draws widgets from queue 3000 up by
/// depth).
/// </summary>
public class RenderQueueOverride : MonoBehaviour
{
	private const int UI_START_QUEUE = 3000;

	public int m_RenderQueue;
	public bool m_UpdateChildRenderers;
	public UIWidget m_RelativeToWidget;

	void Start()
	{
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		int nQueue = m_RenderQueue;
		if (m_RelativeToWidget != null)
			nQueue += UI_START_QUEUE + m_RelativeToWidget.depth + 1;
		Renderer[] aRenderers = m_UpdateChildRenderers ? GetComponentsInChildren<Renderer>(true) : GetComponents<Renderer>();
		foreach (Renderer oRenderer in aRenderers)
		{
			foreach (Material oMaterial in oRenderer.materials)
			{
				if (oMaterial != null)
					oMaterial.renderQueue = nQueue;
			}
		}
	}
}
