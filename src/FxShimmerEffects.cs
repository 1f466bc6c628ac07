/*
 * Loops shimmer effects without end: after each random wait it plays the Fx particles and, if
 * Sheen is set, runs its UV scroller for letFinish seconds, then stops it and resets its x offset
 * to -2. A new loop starts on every OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxShimmerEffects : MonoBehaviour {

	public GameObject Fx;
	public GameObject Sheen;
	public bool useHackForNoPop;
	public float minDelay = 10f;
	public float maxDelay = 30f;
	public float letFinish = 2f;

	// Use this for initialization
	void OnEnable () {
		StartCoroutine(RandomDelayLoop());
	}

	public IEnumerator RandomDelayLoop()
	{
		while (true)
		{
			float delay = Random.Range(minDelay, maxDelay);
			yield return new WaitForSeconds(delay);
			if (Fx != null)
			{
				Fx.GetComponent<ParticleSystem>().Play();
			}
			if (Sheen != null)
			{
				Sheen.GetComponent<scrolling_uvs>().enabled = true;
				// With the flag on, the sheen's mesh renderer is enabled 0.3 seconds after
				// scrolling starts, which adds that time to each cycle.
				if (useHackForNoPop)
				{
					yield return new WaitForSeconds(0.3f);		// hack to delay for when event gets thrown late
					Sheen.GetComponent<MeshRenderer>().enabled = true;
				}
				yield return new WaitForSeconds(letFinish);
				Sheen.GetComponent<scrolling_uvs>().enabled = false;
				Sheen.GetComponent<scrolling_uvs>().offsetx = -2;
			}
		}
	}
}
