using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Renders a UILabel once into a Texture2D shown on this object's renderer, then blanks the label
/// so only the texture remains visible.
/// </summary>
public class UILabelRenderTexture : MonoBehaviour {

	public int m_Width = 512;
	public int m_Height = 128;
	private const int m_MaxWidth = 512;

	public UILabel m_Label;

	public LayerMask m_LayerMask;

	private Camera m_RenderCam;	

	public int m_DelayExtraFrames = 0;

	private string m_sCachedLabelString = null;

	private string m_sTextChangePending = null;

	private bool m_bIsRendering = false;

	private List<Texture2D> createdTextures = new List<Texture2D>(1);

	private int GetRequiredLayer()
	{
		return LayerMask.NameToLayer("RenderTex");
	}

	void OnEnable()
	{
		StartCoroutine(crWaitAndBuild(m_DelayExtraFrames));
	}

	/// <summary>
	/// Destroys every texture this component created so they do not leak across enable cycles.
	/// </summary>
	void OnDisable()
	{
		GetComponent<Renderer>().material.mainTexture = null;

		for(int i = 0; i < createdTextures.Count; i++)
			Destroy (createdTextures[i]);
		createdTextures.Clear();

		DestroyRenderCam();
		m_sTextChangePending = null;
	}

	void DestroyRenderCam()
	{
		if (m_RenderCam != null)
		{
			Destroy(m_RenderCam.gameObject);
			m_RenderCam = null;
		}
	}

	/// <summary>
	/// Text changes are applied only between renders, so a change requested mid-render waits for
	/// the next free frame.
	/// </summary>
	void Update()
	{
		// if not rendering something then we can request a text change here
		if (m_bIsRendering == false && m_sTextChangePending != null)
		{
			// set our pending string
			m_sCachedLabelString = m_sTextChangePending;
			// start our build coroutine
			StartCoroutine(crWaitAndBuild(0));
			// clear pending text
			m_sTextChangePending = null;
		}
	}

	public void RequestTextChange(string sNewText)
	{
		m_sTextChangePending = sNewText;
	}

	/// <summary>
	/// Waits at least one frame plus the extra delay, and again until the label is processed, so
	/// the bounds measured come from the new text.
	/// </summary>
	IEnumerator crWaitAndBuild(int nDelayExtraFrames)
	{
		m_bIsRendering = true;

		// 1st wait for X frames
		int nDelayFrames = nDelayExtraFrames + 1;
		for (int i = 0; i < nDelayFrames; i++)
		{
			yield return null;
		}

		// swap label and parent layers to RenderTex
		int nRequiredLayer = GetRequiredLayer();
		GameObject pParentGameObject = null;
		if (m_Label.gameObject.transform.parent != null)
		{
			pParentGameObject = m_Label.gameObject.transform.parent.gameObject;
		}
		m_Label.gameObject.layer = nRequiredLayer;
		if (pParentGameObject != null)
		{
			pParentGameObject.layer = nRequiredLayer;
		}

		// check cache but don't set it yet
		if (m_sCachedLabelString != null)
		{
			m_Label.text = string.Copy(m_sCachedLabelString);
		}

		InitRenderCam();

		// wait until end of frame before measuring text
		yield return new WaitForEndOfFrame();
		while (m_Label.shouldBeProcessed)
		{
			yield return null;
		}

		// Now initialize and scale our camera
		m_RenderCam.enabled = true;

		// send our camera to the label
		m_RenderCam.gameObject.transform.parent = m_Label.transform;
		m_RenderCam.gameObject.transform.ResetLocal();
		// The camera is parented to the label only to copy its position and rotation, then
		// detached with unit scale so the bounds are measured in unscaled space.
		m_RenderCam.gameObject.transform.parent = null;
		m_RenderCam.gameObject.transform.localScale = Vector3.one;

		Bounds bounds = m_Label.CalculateBounds (m_RenderCam.gameObject.transform);

		m_RenderCam.orthographicSize = bounds.size.y / 2f;

		int nWidth = m_Width;
		int nHeight = m_Height;
		// Width is capped at 512 and height scaled to keep the ratio: 1024x128 becomes 512x64.
		if (nWidth > m_MaxWidth)
		{
			nHeight = (int)((float)nHeight * 512f / (float)nWidth);
			nWidth = m_MaxWidth;
		}

		// Create texture
		RenderTexture pTempTex = RenderTexture.GetTemporary(nWidth, nHeight);
		
		// Create our texture that gets rendered to
		m_RenderCam.targetTexture = pTempTex;

		// ReadPixels reads from the active render target, so it is switched to the camera's
		// texture and restored afterward.
		RenderTexture currentRT = RenderTexture.active;
		RenderTexture.active = m_RenderCam.targetTexture;

		// Render + apply
		m_RenderCam.Render();

		Texture2D createdTexture = new Texture2D(nWidth, nHeight, TextureFormat.ARGB32, false);
		createdTexture.name = "UILabelRenderTexture - " + name;
		createdTexture.ReadPixels(new Rect(0, 0, nWidth, nHeight), 0, 0);
		createdTexture.Apply(true, true);
		
		for (int i = 0; i < createdTextures.Count; i++)
			Destroy(createdTextures[i]);
		createdTextures.Clear();
		createdTextures.Add(createdTexture);

		RenderTexture.active = currentRT;
		
		m_RenderCam.targetTexture = null;

		// Release texture
		RenderTexture.ReleaseTemporary(pTempTex);
		
		// Set the material of the renderer to be the new texture
		GetComponent<Renderer>().material.mainTexture = createdTexture;

		// need to restore this text to the label
		if (m_sCachedLabelString == null)
			m_sCachedLabelString = string.Copy(m_Label.text);		
		m_Label.text = string.Empty;

		DestroyRenderCam();

		m_bIsRendering = false;
	}

	void InitRenderCam()
	{
		GameObject newGo = new GameObject("UILabelRenderTextureCam");
		Camera newCam = newGo.AddComponent<Camera>();		
		
		newCam.orthographic = true;
		newCam.orthographicSize = 1;
		newCam.clearFlags = CameraClearFlags.SolidColor;
		newCam.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		newCam.cullingMask = m_LayerMask;
		// Near and far planes of -2 and 2 keep the flat label, which sits on the camera's plane,
		// inside the view.
		newCam.nearClipPlane = -2;
		newCam.farClipPlane = 2;
		newCam.enabled = false;
		
		m_RenderCam = newCam;
	}
}
