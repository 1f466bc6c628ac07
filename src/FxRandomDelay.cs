/*
 * Plays the Fx particle system once, after a random delay between minDelay and maxDelay seconds,
 * counted from Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxRandomDelay : MonoBehaviour {

public GameObject Fx;
public float minDelay = 10f;
public float maxDelay = 30f;
	
	// Use this for initialization
	void Start () {
		StartCoroutine(RandomDelayLoop());
	}
	
public IEnumerator RandomDelayLoop()
{
   // Float overload, so any value in the range can come out, e.g. 10 to 30 with the defaults.
   float delay = Random.Range(minDelay, maxDelay);
   yield return new WaitForSeconds(delay);
   Fx.GetComponent<ParticleSystem>().Play();
}
}
