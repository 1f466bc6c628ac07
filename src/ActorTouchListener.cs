using UnityEngine;

/// <summary>
/// Makes a character react when tapped: its animator gets m_Trigger and m_Sound plays.
/// </summary>
public class ActorTouchListener : MonoBehaviour
{
	public Animator m_Animator;
	public string m_Trigger = "Touch";
	public string m_Sound;

	void OnClick()
	{
		Animator oAnimator = m_Animator != null ? m_Animator : GetComponentInChildren<Animator>();
		if (oAnimator != null && !string.IsNullOrEmpty(m_Trigger))
			oAnimator.SetTrigger(m_Trigger);
		if (!string.IsNullOrEmpty(m_Sound))
			zAudioController.Play(m_Sound);
	}
}
