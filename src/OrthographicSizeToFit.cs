using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Set a camera's orthographicSize to exactly fit a width
/// </summary>
public class OrthographicSizeToFit : MonoBehaviour 
{
	public float m_Width;

	private float m_OldSize;

	void OnEnable() 
	{
		m_OldSize = Camera.main.orthographicSize;

		// This value is the aspect ratio (width / height), not a height.
		float fHeight = (float)Screen.width/(float)Screen.height;

		// orthographicSize is half the visible height, so half of m_Width divided by the aspect
		// fits exactly m_Width. For example, a width of 20 at 16:9 gives 10 / 1.778 = 5.625.
		Camera.main.orthographicSize = m_Width / 2 / fHeight;
	}

	void OnDisable()
	{
		// The main camera may already be gone during scene teardown.
		if (Camera.main != null)
		{
			Camera.main.orthographicSize = m_OldSize;
		}
	}
}
