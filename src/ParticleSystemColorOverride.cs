/*
 * Applies one start colour to a list of particle systems, skipping null entries. TrySetColor does
 * nothing when the object or its component is missing.
 */
using UnityEngine;

public class ParticleSystemColorOverride : MonoBehaviour
{
	public ParticleSystem[] m_ParticleSystems;
	
	public void SetStartColor(Color startColor)
	{
		foreach (ParticleSystem system in m_ParticleSystems)
		{
			if (system != null)
			{
				system.startColor = startColor;
			}
		}
	}

	public static void TrySetColor(GameObject psObject, Color color)
	{
		if (psObject != null)
		{
			ParticleSystemColorOverride translator = psObject.GetComponent<ParticleSystemColorOverride>();
			if (translator != null)
			{
				translator.SetStartColor(color); 
			}
		}
	}
}
