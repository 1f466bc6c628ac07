using UnityEngine;
using System.Collections;

/// <summary>
/// Scales a popup in (Present) and out (Dismiss) and tells listeners through PresentEvent and
/// DismissEvent. The Realtime forms run while the game is paused (Time.timeScale 0).
/// </summary>
public class UIPopupAnimator : MonoBehaviour
{
	public class PresentEvent : ZGameEvent
	{
		public PresentEvent(UIPopupAnimator pPopupAnimator)
		{
			m_pPopupAnimator = pPopupAnimator;
		}
		public UIPopupAnimator m_pPopupAnimator;
	}

	public class DismissEvent : ZGameEvent
	{
		public DismissEvent(UIPopupAnimator pPopupAnimator, bool bRealClick)
		{
			m_pPopupAnimator = pPopupAnimator;
			m_bRealClick = bRealClick;
		}
		public UIPopupAnimator m_pPopupAnimator;
		/// <summary>
		/// The player closed the popup, rather than the game.
		/// </summary>
		public bool m_bRealClick;
	}

	public float m_fTime = 0.25f;

	private Vector3 m_vScale = Vector3.one;
	private bool m_bScaleKnown;
	private Coroutine m_Animation;

	public bool IsAnimating()
	{
		return m_Animation != null;
	}

	public void Present()
	{
		Present(false);
	}

	public void PresentRealtime()
	{
		Present(true);
	}

	/// <param name="bRealClick">The player closed the popup, rather than the game.</param>
	/// <param name="bDeactivate">The popup is deactivated at the end; false leaves it active
	/// (shrunk away) so it keeps listening and can be presented again.</param>
	/// <param name="bRealtime">Runs on real time, for a paused game.</param>
	public void Dismiss(bool bRealClick = true, bool bDeactivate = true, bool bRealtime = false)
	{
		if (!gameObject.activeInHierarchy)
			return;
		KnowScale();
		Animate(m_vScale, Vector3.zero, bRealtime, bDeactivate);
		ZEventSystem.Raise(new DismissEvent(this, bRealClick));
	}

	void Awake()
	{
		KnowScale();
	}

	void OnDisable()
	{
		// Coroutines stop with the object, so the popup is left at its full size.
		if (m_Animation != null)
		{
			m_Animation = null;
			transform.localScale = m_vScale;
		}
	}

	private void KnowScale()
	{
		if (!m_bScaleKnown && transform.localScale != Vector3.zero)
		{
			m_vScale = transform.localScale;
			m_bScaleKnown = true;
		}
	}

	private void Present(bool bRealtime)
	{
		if (!gameObject.activeSelf)
			gameObject.SetActive(true);
		KnowScale();
		Animate(Vector3.zero, m_vScale, bRealtime, false);
		ZEventSystem.Raise(new PresentEvent(this));
	}

	private void Animate(Vector3 vFrom, Vector3 vTo, bool bRealtime, bool bDeactivate)
	{
		if (m_Animation != null)
			StopCoroutine(m_Animation);
		m_Animation = null;
		if (!gameObject.activeInHierarchy)
		{
			transform.localScale = vTo;
			return;
		}
		m_Animation = StartCoroutine(crAnimate(vFrom, vTo, bRealtime, bDeactivate));
	}

	IEnumerator crAnimate(Vector3 vFrom, Vector3 vTo, bool bRealtime, bool bDeactivate)
	{
		float fTime = 0.0f;
		transform.localScale = vFrom;
		while (fTime < m_fTime)
		{
			yield return null;
			fTime += bRealtime ? Time.unscaledDeltaTime : Time.deltaTime;
			float t = Mathf.Clamp01(fTime / Mathf.Max(m_fTime, 0.0001f));
			t = t * t * (3.0f - 2.0f * t);
			transform.localScale = Vector3.Lerp(vFrom, vTo, t);
		}
		transform.localScale = vTo;
		m_Animation = null;
		if (bDeactivate)
		{
			gameObject.SetActive(false);
			transform.localScale = m_vScale;
		}
	}
}
