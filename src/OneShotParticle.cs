using UnityEngine;

/// <summary>
/// A particle effect that plays once. destroyTime is how long it takes to finish; owners use it
/// (with m_PauseIgnore, to count it in real time) to destroy the effect when it is done.
/// </summary>
public class OneShotParticle : MonoBehaviour
{
	public float destroyTime = 1.0f;
	public bool m_PauseIgnore;

	/// <summary>
	/// Plays every particle system of the effect from its start.
	/// </summary>
	public void Play()
	{
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Stop(false);
			ps.Play(false);
		}
	}
}
