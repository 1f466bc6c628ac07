/*
 * Drives trail emission from a moving object. Each frame it turns elapsed time and emission rate
 * into a particle count for each trail system of a shared ParticlePop instance, then queues those
 * particles at the object's position along with its velocity. SetParticleInstance binds and resets
 * the per-system state. The component disables itself once every trail system has finished, and
 * re-enabling it fetches the instance again from the manager.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleTrail : MonoBehaviour
{
	private class SystemState
	{
		public ParticleSystem m_particleSystem;
		public ParticlePop.SystemInfo m_systemInfo;
		public int m_nNumEmitted;
		public float m_fEmissionRate;
		public float m_fDelay;
	}

	public ParticlePop m_ParticlePop;
	public Color m_Color;

	ParticlePop m_instance;
	float m_fTime;
	List< SystemState > m_systemStates;
	static int MAX_SYSTEMS = 8;
	int m_nNumSystems;
	Vector3 m_vPreviousPosition;
	bool m_bFirstFrame;

	/// <summary>
	/// Preallocates MAX_SYSTEMS states. SetParticleInstance indexes them by system, so a prefab may
	/// list at most 8 systems.
	/// </summary>
	void Awake()
	{
		m_systemStates = new List<SystemState>(MAX_SYSTEMS);

		for (int i = 0; i < MAX_SYSTEMS; ++i)
		{
			m_systemStates.Add(new SystemState());
		}

		m_nNumSystems = 0;
	}

	public void SetParticleInstance(ParticlePop prefab, ParticlePop instance) {
		if (m_systemStates != null)
		{
			m_ParticlePop = prefab;
			m_instance = instance;

			m_nNumSystems = 0;
			for (int i = 0; i < m_ParticlePop.m_ParticleSystems.Count; ++i)
			{
				m_systemStates[i].m_systemInfo = m_instance.m_ParticleSystems[i];
				m_systemStates[i].m_particleSystem = m_systemStates[i].m_systemInfo.m_System;
				m_systemStates[i].m_particleSystem.enableEmission = false;
				m_systemStates[i].m_nNumEmitted = 0;
				m_systemStates[i].m_fDelay = m_systemStates[i].m_particleSystem.startDelay;
				m_systemStates[i].m_fEmissionRate = m_systemStates[i].m_particleSystem.emissionRate;
				++m_nNumSystems;
			}

			m_vPreviousPosition = transform.position;
			m_bFirstFrame = true;
			m_fTime = 0.0f;
		}
	}

	void OnEnable()
	{
		ParticlePopManager mgr = ParticlePopManager.get;
		if (mgr == null || m_ParticlePop == null) return;
		SetParticleInstance(m_ParticlePop, mgr.GetInstance(m_ParticlePop, false));
	}

	void Update()
	{
		if (m_instance == null)
		{
			return;
		}

		float fDeltaTime = Time.deltaTime;
		m_fTime += fDeltaTime;
		
		bool bAnyActive = false;

		if (m_bFirstFrame)
		{
			// On the first frame the previous position equals the current one, so the starting
			// velocity is zero.
			m_vPreviousPosition = transform.position;
			m_bFirstFrame = false;
		}

		Vector3 vVelocity = (transform.position - m_vPreviousPosition) / fDeltaTime;
		m_vPreviousPosition = transform.position;

		for (int i = 0; i < m_nNumSystems; ++i)
		{
			SystemState systemState = m_systemStates[i];

			if (!systemState.m_systemInfo.m_IsTrail)
			{
				continue;
			}

			if (m_fTime > systemState.m_particleSystem.duration && !systemState.m_systemInfo.m_System.loop)
			{
				continue;
			}

			bAnyActive = true;

			// Uses the same cumulative count as ParticlePop: rate 20, delay 0.1 and time 0.3 give
			// 4 in total, so only the gap above m_nNumEmitted is queued.
			int nNumParticles = Mathf.FloorToInt((m_fTime - systemState.m_fDelay) * systemState.m_fEmissionRate);

			if (nNumParticles > systemState.m_nNumEmitted)
			{
				int nNumNewParticles = nNumParticles - systemState.m_nNumEmitted;
				// By this point m_vPreviousPosition already holds this frame's position.
				m_instance.PlayTrail(nNumNewParticles, fDeltaTime, m_vPreviousPosition, vVelocity, m_Color, systemState.m_systemInfo);
				systemState.m_nNumEmitted = nNumParticles;
			}
		}

		if (!bAnyActive)
		{
			enabled = false;
		}
	}
}
