using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A particle system that emits bursts in the colours of its table: Emit sends each entry's count
/// of particles in its colour, one entry a frame; m_isEmitting is true until the last is out.
/// </summary>
public class ColoredParticles : MonoBehaviour
{
	[Serializable]
	public class ColorEntry
	{
		public Color m_Color = Color.white;
		public int m_Count = 10;
	}

	public ParticleSystem m_ParticleSystem;
	public List<ColorEntry> m_colorTable = new List<ColorEntry>();
	public bool m_isEmitting { get; private set; }

	public void Emit()
	{
		if (m_ParticleSystem == null)
			m_ParticleSystem = GetComponent<ParticleSystem>();
		if (m_ParticleSystem == null || m_colorTable.Count == 0 || !gameObject.activeInHierarchy)
			return;
		m_isEmitting = true;
		StartCoroutine(crEmit());
	}

	IEnumerator crEmit()
	{
		foreach (ColorEntry entry in m_colorTable)
		{
			m_ParticleSystem.startColor = entry.m_Color;
			m_ParticleSystem.Emit(entry.m_Count);
			yield return null;
		}
		m_isEmitting = false;
	}

	void OnDisable()
	{
		m_isEmitting = false;
	}
}
