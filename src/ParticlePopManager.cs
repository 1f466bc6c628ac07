/*
 * Keeps one shared ParticlePop instance per prefab, built on the first request and reused
 * afterwards, and routes pops to it. When the prefab has trail systems, it also attaches a
 * ParticleTrail to the given object. Reset destroys every instance and empties the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlePopManager
{
	public static ParticlePopManager get { get; set; }

	Dictionary<ParticlePop, ParticlePop> m_PrefabToInstance = new Dictionary<ParticlePop, ParticlePop>();

	public void Reset() 
	{
		if (m_PrefabToInstance == null) return;
		foreach (ParticlePop pop in m_PrefabToInstance.Values) {
			if (pop != null) {
				GameObject.Destroy(pop.gameObject);
			}
		}
		m_PrefabToInstance.Clear();
	}

	public ParticlePop GetInstance(ParticlePop prefab, bool bUIPop)
	{
		ParticlePop popInstance = null;
		
		if (!m_PrefabToInstance.TryGetValue(prefab, out popInstance))
		{
			// The cache is keyed by prefab alone, so the parent picked on the first request stays
			// for later calls, whatever bUIPop they pass.
			Transform parent = Game.Get.gameObject.transform;
			if (bUIPop)
			{
				parent = UIGlobal.instance.m_UI.m_ParticleTransform;
			}
			
			GameObject instance = Prefabber.Build(prefab.gameObject, parent, true);
			popInstance = instance.GetComponent<ParticlePop>();
			popInstance.transform.parent = parent;
			popInstance.transform.ResetLocal();

			if (Puzzle.get != null) //if puzzle is not null, we are inside a puzzle
			{
				// compute inverse of transform scale
				popInstance.transform.localScale = popInstance.transform.lossyScale.Inverse();

				//scale stuff by the scale of the current board
				float fScale = Puzzle.get.fPuzzleScale/2.1f;
				// Applied once, when the instance is created: fPuzzleScale 4.2 gives fScale 2,
				// doubling start size, speed and rotation.
				ParticleSystem[] stuff = popInstance.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem system in stuff)
				{
					system.startSize *= fScale;
					system.startSpeed *= fScale;
					system.startRotation *= fScale;
				}
			}

			m_PrefabToInstance.Add(prefab, popInstance);
		}
		
		return popInstance;
	}

	public void PlayPop(ParticlePop prefab, Vector3 vPosition, Color color, GameObject go, bool bUIPop = false)
	{
		ParticlePop popInstance = GetInstance(prefab, bUIPop);
		
		if (popInstance.HasTrail && (go != null)) 
		{
			ParticleTrail particleTrail = go.AddMissingComponent<ParticleTrail>();
			particleTrail.m_Color = color;
			particleTrail.SetParticleInstance(prefab, popInstance);
			particleTrail.enabled = true;
		}

		// The prefab's local position is an offset added to every pop.
		popInstance.PlayPop( vPosition + prefab.transform.localPosition, color );
	}
}
