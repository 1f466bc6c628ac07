/*
 * Plays the audio entry named by audioID each time this component is disabled.
 */
using UnityEngine;

public class PlaySoundOnDisable : MonoBehaviour 
{
	public string audioID;

	void OnDisable()
	{
		zAudioController.Play(audioID);
	}
}
