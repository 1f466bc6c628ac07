using UnityEngine;
using System.Collections;

public class PostGameCelebrationHelper : MonoBehaviour
{
	public Transform m_Target;

	/// <summary>
	/// Removes only this helper, not the game object, so the tween keeps running.
	/// </summary>
	void StartSlide(float time)
	{
		Hashtable hash = iTween.Hash("position", m_Target.position, "time", time, "easeType", "linear");
		iTween.MoveTo(this.gameObject, hash);

		//just to make sure this only happens once
		Destroy(this);
	}
}
