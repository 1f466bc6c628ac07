/*
 * Restarts whatever state the animator's base layer is in at the inspector's normalized time,
 * where 0 is the start and 1 the end.
 */
using UnityEngine;

public class AnimatorStartOffset : MonoBehaviour
{
	[Range(0f, 1f)]
	public float m_NormalizedTimeOffset;

	private void Start()
	{
		Animator component = GetComponent<Animator>();
		if (component != null)
		{
			AnimatorStateInfo currentAnimatorStateInfo = component.GetCurrentAnimatorStateInfo(0);
			component.Play(currentAnimatorStateInfo.nameHash, 0, m_NormalizedTimeOffset);
		}
	}
}
