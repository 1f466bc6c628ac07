using UnityEngine;
using System.Collections;

/// <summary>
/// A friend leaving the photo booth: m_Actor plays its exit, and when the exit has run its
/// course "BoothExitComplete" is raised as an AnimatorEvent and this object goes.
/// </summary>
public class UIBoothExitAnim : MonoBehaviour
{
	public Actor m_Actor;
	public float m_Duration = 1.0f;

	IEnumerator Start()
	{
		if (m_Actor != null)
			m_Actor.Play(Actor.eParams.Exit);
		yield return new WaitForSeconds(m_Duration);
		ZEventSystem.Raise(new AnimatorEvent(gameObject, "BoothExitComplete"));
		ZDestroy.Destroy(gameObject);
	}
}
