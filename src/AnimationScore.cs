using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The sound track of an animation: each cue's sound plays when the animation's time reaches it.
/// Pause holds the time (and the cues) while the animation is held.
/// </summary>
public class AnimationScore : MonoBehaviour
{
	[Serializable]
	public class Cue
	{
		public float m_Time;
		public string m_Sound;
	}

	public List<Cue> m_Cues = new List<Cue>();

	private float m_fTime;
	private int m_nNext;
	private bool m_bPaused;

	public void Pause()
	{
		m_bPaused = true;
	}

	public void Unpause()
	{
		m_bPaused = false;
	}

	void Update()
	{
		if (m_bPaused)
			return;
		m_fTime += Time.deltaTime;
		while (m_nNext < m_Cues.Count && m_Cues[m_nNext].m_Time <= m_fTime)
		{
			zAudioController.Play(m_Cues[m_nNext].m_Sound);
			m_nNext++;
		}
	}
}
