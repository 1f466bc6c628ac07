/*
 * Swaps this renderer's shader for an override at Start and puts the saved shader back on the
 * first disable, after which the component destroys itself.
 */
using UnityEngine;

public class ShaderOverride : MonoBehaviour
{
	public Shader m_OverrideShader;

	private Shader m_OriginalShader;

	private Renderer m_Renderer;

	private bool bShaderOverridden;

	private void Start()
	{
		m_Renderer = GetComponent<Renderer>();
		if (m_Renderer != null && m_Renderer.sharedMaterial != null && m_OverrideShader != null)
		{
			m_OriginalShader = m_Renderer.sharedMaterial.shader;
			// Reading material gives this renderer its own material copy, so the shared material
			// used by other renderers keeps its shader.
			m_Renderer.material.shader = m_OverrideShader;
			bShaderOverridden = true;
		}
	}

	private void OnDisable()
	{
		if (bShaderOverridden && m_Renderer != null && m_Renderer.material != null)
		{
			m_Renderer.material.shader = m_OriginalShader;
		}
		m_OriginalShader = null;
		m_Renderer = null;
		bShaderOverridden = false;
		m_OverrideShader = null;
		Object.Destroy(this);
	}
}
