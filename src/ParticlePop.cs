/*
 * Emits particle bursts and trails for several ParticleSystems at given world positions by moving
 * freshly emitted particles by hand. Awake saves each system's start delay and then zeroes it, so
 * PlayPop either emits a burst at once or emits it from a coroutine after the saved delay.
 * Continuous emission from PlayPop and trail emission through PlayTrail only fill each system's
 * queue. Update then flushes every queue with one Emit per system.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticlePop : MonoBehaviour
{
	/// <summary>
	/// Per-system Inspector settings plus runtime queue state. m_Burst is the count PlayPop emits
	/// at once, and PlayPop skips m_IsTrail systems, which ParticleTrail drives instead.
	/// </summary>
	[System.Serializable]
	public class SystemInfo
	{
		public ParticleSystem m_System;
		public bool m_UseColor;
		public bool m_IsTrail;
		public int m_Burst = 1;
		public float m_startDelay
		{
			get;
			private set;
		}

		public QueuedEmit[] Queue { get; set; }
		public int NumQueued { get; set; }
	
		/// <summary>
		/// Must run before anything is queued, because Queue is null until then. Zeroing the
		/// system's own startDelay stops Emit from waiting, and crPlayDelayed uses the saved value
		/// instead.
		/// </summary>
		public void Init()
		{
			Queue = new QueuedEmit[ QUEUE_SIZE ];
			NumQueued = 0;

			m_startDelay = m_System.startDelay;
			m_System.startDelay = 0.0f;
		}
	}

	public List<SystemInfo> m_ParticleSystems;

	/*
		Pre-queue the emits, and do one call
	*/
	const int QUEUE_SIZE = 128 * 1;
	const int PART_SIZE = QUEUE_SIZE * 16;

	public struct QueuedEmit
	{
		public int m_NumParticles;
		public Vector3 m_Position;
		public Vector3 m_Velocity;
		public Color   m_Color;
		public float   m_DeltaTime;
	};

	int m_nQueuedParticleCount = 0;
	ParticleSystem.Particle[] m_particles = new ParticleSystem.Particle[PART_SIZE];

	public bool HasTrail { get; private set; }

	public void Awake()
	{
		HasTrail = false;

		foreach (SystemInfo systemInfo in m_ParticleSystems) 
		{
			systemInfo.Init ();
			HasTrail |= systemInfo.m_IsTrail;
		}
	}

	public void Update()
	{
		PlayQueued();
	}

	public void PlayPop(Vector3 position, Color pieceColor)
	{
		foreach (SystemInfo systemInfo in m_ParticleSystems) 
		{
			if (!systemInfo.m_IsTrail) 
			{
				if (systemInfo.m_startDelay > 0) {
					StartCoroutine(crPlayDelayed(position, pieceColor, systemInfo));
				} else {
					Play( systemInfo.m_Burst, position, Vector3.zero, pieceColor, systemInfo );
				}

				// Runs alongside the burst: a positive emissionRate adds continuous emission
				// through the queue for the system's duration.
				if (systemInfo.m_System.emissionRate > 0) {
					StartCoroutine(crPlayEmission(position, pieceColor, systemInfo));
				}
			}
		}
	}

	public void PlayTrail(int nNumParticles, float fDeltaTime, Vector3 position, Vector3 velocity, Color pieceColor, SystemInfo systemInfo)
	{
		QueueEmit(nNumParticles, fDeltaTime, position, velocity, pieceColor, systemInfo ); 
	}

	void Play(int nNumParticles, Vector3 position, Vector3 velocity, Color pieceColor, SystemInfo systemInfo)
	{
		ParticleSystem system = systemInfo.m_System;

		// A burst is clamped to the free slots; for example, max 100 with 95 alive lets only 5 of
		// a burst of 8 through.
		nNumParticles = Mathf.Min( nNumParticles, system.maxParticles - system.particleCount );

		if (nNumParticles <= 0)
			return;

		system.enableEmission = false;
		system.Emit(nNumParticles);
		system.GetParticles(m_particles);

		// The newly emitted particles are taken to be the last nNumParticles entries of the array,
		// so only those are moved and recoloured.
		int nStartParticle = system.particleCount - nNumParticles;

		bool useColor = systemInfo.m_UseColor;

		Vector3 vTransformPosition = system.transform.position;

		for (int i = 0; i < nNumParticles; ++i)
		{
			int nParticleId = i + nStartParticle;
			// Emit spawns around the system's own transform. Subtracting that origin and adding
			// the target moves each new particle to the requested position while keeping its spawn
			// offset.
			m_particles[nParticleId].position = m_particles[nParticleId].position - vTransformPosition + position;
			
			if (useColor)
			{
				Color particleColor = pieceColor;
				// Takes the piece's RGB but keeps the particle's own alpha, scaling its 0-255 byte
				// to 0-1, so 128 becomes about 0.5.
				particleColor.a = (float)m_particles[nParticleId].color.a / 255;
				m_particles[nParticleId].color = particleColor;
			}
		}

		system.SetParticles(m_particles, system.particleCount);
	}

	IEnumerator crPlayDelayed(Vector3 position, Color pieceColor, SystemInfo system)
	{
		yield return new WaitForSeconds(system.m_startDelay);
		
		Play( system.m_Burst, position, Vector3.zero, pieceColor, system );
	}

	IEnumerator crPlayEmission(Vector3 position, Color pieceColor, SystemInfo system)
	{
		float fTime = 0;
		int nNumEmitted = 0;
		while (fTime < system.m_System.duration)
		{
			float fDeltaTime = Time.deltaTime;
			fTime += fDeltaTime;

			// Uses a cumulative count, so fractional particles carry over between frames. At rate
			// 10, fTime 0.25 gives 2 in total, and if 1 was already sent, only 1 more is queued.
			// The live startDelay read here was set to zero by Init.
			int nNumParticles = Mathf.FloorToInt((fTime - system.m_System.startDelay) * system.m_System.emissionRate);		
			
			if (nNumParticles > nNumEmitted)
			{
				int nNumNewParticles = nNumParticles - nNumEmitted;
				PlayTrail(nNumNewParticles, fDeltaTime, position, Vector3.zero, pieceColor, system);
				nNumEmitted = nNumParticles;
			}

			yield return null;
		}
	}

	void QueueEmit(int nNumParticles, float fDeltaTime, Vector3 position, Vector3 velocity, Color pieceColor, SystemInfo systemInfo)
	{
		QueuedEmit emit = new QueuedEmit();
		emit.m_NumParticles = nNumParticles;
		emit.m_Position = position;
		emit.m_Velocity = velocity;
		emit.m_Color = pieceColor;
		emit.m_DeltaTime = fDeltaTime;

		// When 128 entries are already waiting, the emit is dropped.
		if (systemInfo.NumQueued < systemInfo.Queue.Length)
		{
			systemInfo.Queue[ systemInfo.NumQueued ] = emit;
			systemInfo.NumQueued++;
		}
	}

	void PlayQueued()
	{
		foreach (SystemInfo systemInfo in m_ParticleSystems) 
		{	
			ParticleSystem system = systemInfo.m_System;
			bool useColor = systemInfo.m_UseColor;
			
			// find the number of particles in queue
			int nNumParticles = 0;
			for (int i = 0; i < systemInfo.NumQueued; ++i)
			{
				nNumParticles += systemInfo.Queue[i].m_NumParticles;
			}
			
			nNumParticles = Mathf.Min( nNumParticles, system.maxParticles - system.particleCount );
			
			// If nothing fits, NumQueued is left unchanged, so the entries are retried next frame.
			if (nNumParticles <= 0)
				continue;
			
			system.enableEmission = false;
			system.Emit(nNumParticles);
			system.GetParticles(m_particles);

			if (m_particles == null)
			{
				continue;
			}

			int nStartParticle = system.particleCount - nNumParticles;
			
			for (int i = 0; i < systemInfo.NumQueued; ++i)
			{
				int nNumEmit = systemInfo.Queue[i].m_NumParticles;
				
				// cap the num of emits to the available particles
				nNumEmit = Mathf.Min( nNumEmit, system.particleCount - nStartParticle );
				
				Vector3 vPosition = systemInfo.Queue[i].m_Position;
				Vector3 vVelocity = systemInfo.Queue[i].m_Velocity;
				Color color = systemInfo.Queue[i].m_Color;
				float fDeltaTime = systemInfo.Queue[i].m_DeltaTime;
				
				Vector3 vTransformPosition = system.transform.position;
				
				for (int j = 0; j < nNumEmit; ++j)
				{
					// Spreads an entry's particles along the path moved in its frame. For example,
					// 4 particles with velocity (10,0,0) and dt 0.02 get x offsets of 0.05, 0.1,
					// 0.15 and 0.2.
					float fTimePercent = (float)(j + 1) / (float)nNumEmit;
					
					int nParticleId = j + nStartParticle;
					m_particles[nParticleId].position = m_particles[nParticleId].position - vTransformPosition + vPosition + vVelocity * fTimePercent * fDeltaTime;
					
					// set the color
					if (useColor)
					{
						Color particleColor = color;
						particleColor.a = (float)m_particles[nParticleId].color.a / 255;
						m_particles[nParticleId].color = particleColor;
					}
				}
				
				// Entries fill consecutive slices of the new particles in queue order.
				nStartParticle += nNumEmit;
			}
		
			systemInfo.NumQueued = 0;
			
			system.SetParticles(m_particles, system.particleCount);
		}
	}
}
