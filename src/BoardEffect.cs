using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An effect a special piece plays across the board (a sweep along a row, a blast ring): it
/// runs for m_Duration and the pieces it passes bounce with it.
/// </summary>
public class BoardEffect : MonoBehaviour
{
	public enum ERotation
	{
		Rot_0,
		Rot_90,
		Rot_180,
		Rot_270,
	}

	public float m_Duration = 0.5f;
	public float m_PieceBounce = 0.2f;

	List<PuzzlePiece> m_Affected = new List<PuzzlePiece>();
	float m_fStart;
	bool m_bPlaying;
	CRPair m_crOrigin;

	public void Play(CRPair crOrigin, ERotation eRotation)
	{
		m_crOrigin = crOrigin;
		transform.localRotation = Quaternion.Euler(0f, 0f, -90f * (int)eRotation);
		m_fStart = Time.time;
		m_bPlaying = true;
	}

	public void AddAffectedPiece(PuzzlePiece pp)
	{
		if (pp != null && !m_Affected.Contains(pp))
			m_Affected.Add(pp);
	}

	void Update()
	{
		if (!m_bPlaying)
			return;
		float t = Mathf.Clamp01((Time.time - m_fStart) / Mathf.Max(0.01f, m_Duration));
		// Pieces bounce as the effect reaches them: nearer pieces first.
		foreach (PuzzlePiece pp in m_Affected)
		{
			if (pp == null || pp.IsMoving)
				continue;
			float fReach = Mathf.Clamp01((pp.coordinates - m_crOrigin).pathDist / 8f);
			float fLocal = Mathf.Clamp01((t - fReach * 0.5f) * 2f);
			pp.animAttach.localScale = Vector3.one * (1f + m_PieceBounce * Mathf.Sin(fLocal * Mathf.PI));
		}
		if (t >= 1f)
		{
			m_bPlaying = false;
			foreach (PuzzlePiece pp in m_Affected)
				if (pp != null)
					pp.animAttach.localScale = Vector3.one;
		}
	}

	public IEnumerator crWaitForFinish()
	{
		while (m_bPlaying)
			yield return null;
	}
}
