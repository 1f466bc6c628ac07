using UnityEngine;

/// <summary>
/// Scrolls the texture of the renderer's material sideways: offsetx moves by speedx a second.
/// </summary>
public class scrolling_uvs : MonoBehaviour
{
	public float offsetx;
	public float speedx = 1.0f;

	private Renderer m_Renderer;

	void Awake()
	{
		m_Renderer = GetComponent<Renderer>();
	}

	void Update()
	{
		offsetx += speedx * Time.deltaTime;
		if (m_Renderer != null)
			m_Renderer.material.mainTextureOffset = new Vector2(offsetx, 0.0f);
	}
}
