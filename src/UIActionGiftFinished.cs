/*
 * A UI action that ends the gift popup right away if the layer-0 animation has passed its end;
 * otherwise it speeds the animation up, hides its own object and waits m_TimeToClose seconds
 * first.
 */
using UnityEngine;
using System.Collections;

public class UIActionGiftFinished : UIAction
{
	public UIGiftPresent	m_GiftUIComponent;
	public Animator			m_GiftAnimator;

	public float			m_FastFwdSpeed = 2.5f;
	public float			m_TimeToClose = 2.0f;

	public override IEnumerator Execute()
	{
		AnimatorStateInfo animStateInfo = m_GiftAnimator.GetCurrentAnimatorStateInfo( 0 );
		if ( animStateInfo.normalizedTime > 1f ) {
			m_GiftUIComponent.Finished();
		}
		else {
			m_GiftAnimator.speed = m_FastFwdSpeed;
			this.gameObject.SetActive( false );
			yield return new WaitForSeconds( m_TimeToClose );
			m_GiftUIComponent.Finished();
		}
	}
}
