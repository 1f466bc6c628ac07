using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// effect for piece pop
public class PiecePop : MonoBehaviour 
{
	//the transform the particle system will move to, along with finding its children transforms that have particle systems
	public Transform m_ParticleSystemTransform = null;
	//optional oneshotparticle to play
	public OneShotParticle m_OneShotParticle = null;
	//particle systems that will set their color and emit
	public List<ColoredParticles> m_ColoredParticleSystems = null;

	//particle information to locate a particle system from the transform given to the prefab
	ParticleSystem.Particle[] m_particles = null;

	//whether or not to use the piece color, could have a mag color or happy color
	public bool m_useFirstPresetColorTable = false;

	//make sure only one set of particles emit at a time
	static bool m_isEmitting = false;
	//whether this instance currently holds the static emitting flag
	bool m_ownsEmitting = false;

	//Set fx
	public void Setup(Vector3 position, Color pieceColor)
	{
		if(m_OneShotParticle)
		{
			m_OneShotParticle.Play();
		}

		StartCoroutine(crPlay(position, pieceColor));
	}

	//release the shared flag if this pop is disabled or destroyed mid-play
	void OnDisable()
	{
		if(m_ownsEmitting)
		{
			m_isEmitting = false;
			m_ownsEmitting = false;
		}
	}

	/// <summary>
	/// The static flag serialises pops across all instances; later pops wait until every system of
	/// the current one stops emitting.
	/// </summary>
	IEnumerator crPlay(Vector3 position, Color pieceColor)
	{
		while(m_isEmitting)
		yield return null;

		m_isEmitting = true;
		m_ownsEmitting = true;
		//move all child systems, but have an actual transform for the prefab to point to please
		m_ParticleSystemTransform.position = position;

		//needs to set the correct color, copy the piece color and emit
		foreach(ColoredParticles colorPS in m_ColoredParticleSystems)
		{
			if(!m_useFirstPresetColorTable)
			{
				// Overwrites the first colour table entry on the shared component, so the piece
				// colour persists until the next pop.
				colorPS.m_colorTable[0].m_Color = pieceColor;
			}
			colorPS.Emit();
		}
		int emittingSystemsCnt = 0;
		do
		{
			yield return null;

			//and keep reference count of how many systems are still emitting
			emittingSystemsCnt = m_ColoredParticleSystems.Count(p => p.m_isEmitting);
			if(emittingSystemsCnt == 0)
			{
				m_isEmitting = false;
				m_ownsEmitting = false;
			}
		}
		while(emittingSystemsCnt > 0);
	}
}
