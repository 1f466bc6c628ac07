/*
 * Moves the Actor found under this object back to a reset point whenever it comes within a set
 * distance of a trigger transform.
 */
using System.Collections;
using UnityEngine;

public class MapActorPositionReset : MonoBehaviour
{
	public Transform m_ResetPosition;

	public Transform m_ResetTrigger;

	public float m_ResetTriggerDistance = 1f;

	private Actor m_Actor;

	private void Start()
	{
		if (m_ResetPosition == null || m_ResetTrigger == null)
		{
			base.enabled = false;
		}
		else
		{
			StartCoroutine(crFindActor());
		}
	}

	private IEnumerator crFindActor()
	{
		// The search happens once, one second after Start; if no Actor is found then, the
		// component disables itself.
		yield return new WaitForSeconds(1f);
		m_Actor = GetComponentInChildren<Actor>();
		if (m_Actor == null)
		{
			base.enabled = false;
			yield break;
		}
	}

	private void Update()
	{
		if (m_Actor != null)
		{
			// The test is strictly closer: with the default distance of 1, an actor 0.5 units away
			// is moved and one exactly 1 away is not.
			if (m_ResetTriggerDistance > Vector3.Distance(m_Actor.transform.position, m_ResetTrigger.position))
			{
				m_Actor.transform.position = m_ResetPosition.transform.position;
			}
		}
	}
}
