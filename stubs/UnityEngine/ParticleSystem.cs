// Stand-in for the game engine (UnityEngine): ParticleSystem, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

    // Simulates its particles (emission over time, bursts by Emit, ageing, moving) without drawing them.
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Color32 color { get; set; }
            public float size { get; set; }
            public float rotation { get; set; }
            public float lifetime { get; set; }        // remaining
        }

        [SerializeField] float m_Duration = 5f, m_StartDelay, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation, m_EmissionRate = 10f;
        [SerializeField] bool m_Loop = true, m_PlayOnAwake = true, m_EnableEmission = true;
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] float m_PlaybackSpeed = 1f;
        [SerializeField] Color m_StartColor = Color.white;
        [SerializeField] ParticleSystemSimulationSpace m_SimulationSpace;
        [NonSerialized] List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Time, m_ToEmit;

        public float duration { get { return m_Duration; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public float startDelay { get { return m_StartDelay; } set { m_StartDelay = value; } }
        public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
        public float startSize { get { return m_StartSize; } set { m_StartSize = value; } }
        public float startRotation { get { return m_StartRotation; } set { m_StartRotation = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }
        public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
        public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        public ParticleSystemSimulationSpace simulationSpace { get { return m_SimulationSpace; } set { m_SimulationSpace = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }
        public int particleCount { get { return m_Particles.Count; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) { if (!ps.m_Playing) { ps.m_Time = 0f; ps.m_ToEmit = 0f; } ps.m_Playing = true; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false; }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (ps.m_Particles.Count > 0 || (ps.m_Playing && (ps.m_Loop || ps.m_Time < ps.m_StartDelay + ps.m_Duration))) return true;
            return false;
        }

        public void Emit(int count)
        {
            count = Math.Min(count, m_MaxParticles - m_Particles.Count);
            Vector3 origin = m_SimulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            for (int i = 0; i < count; i++)
            {
                // Directions are random in a cube, then normalized; Unity instead takes them from
                // its shape module, a cone by default.
                Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
                m_Particles.Add(new Particle
                {
                    position = origin, velocity = dir * m_StartSpeed, color = m_StartColor, size = m_StartSize,
                    rotation = m_StartRotation, lifetime = m_StartLifetime
                });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < Math.Min(size, particles.Length); i++) if (particles[i].lifetime > 0f) m_Particles.Add(particles[i]);
        }

        void OnEnable() { if (m_PlayOnAwake) Play(false); }

        /// <summary>
        /// Particles here only age and move in straight lines at their start speed; Unity's
        /// gravity, size, colour and other lifetime settings are not applied.
        /// </summary>
        internal override void Tick()
        {
            float dt = Time.deltaTime * m_PlaybackSpeed;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.lifetime -= dt;
                p.position += p.velocity * dt;
                if (p.lifetime <= 0f) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
            if (!m_Playing) return;
            m_Time += dt;
            float t = m_Time - m_StartDelay;
            if (t < 0f) return;
            if (!m_Loop && t >= m_Duration)
            {
                if (m_Particles.Count == 0) m_Playing = false;
                return;
            }
            if (!m_EnableEmission) return;
            m_ToEmit += m_EmissionRate * dt;
            int n = (int)m_ToEmit;
            m_ToEmit -= n;
            if (n > 0) Emit(n);
        }
    }
}
