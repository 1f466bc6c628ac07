/*
 * A UI action that plays a legacy Animation clip at m_Speed, optionally destroying the object and
 * waiting for the clip to end.
 */
using UnityEngine;
using System.Collections;

public class UIActionPlayAnim : UIAction {

	public Animation	m_Animation;
	public float		m_Speed;
	public string		m_Clip;
	public bool			m_Wait;
	public bool			m_ThenDestroy;

	public override IEnumerator Execute()
	{
		m_Animation.Play( m_Clip );
		m_Animation[ m_Clip ].speed = m_Speed;
		if ( m_Speed < 0.0f ) {
			m_Animation[ m_Clip ].time = m_Animation[ m_Clip ].length;
		}

		// The wait is the clip length scaled by speed: a 2 s clip at speed -0.5 gives 4 s.
		float delay = Mathf.Abs( m_Animation[ m_Clip ].length / m_Speed );
		if ( m_ThenDestroy ) {
			ZDestroy.Destroy( m_Animation.gameObject, delay );
		}

		if ( m_Wait ) {
			yield return new WaitForSeconds( delay );
		}
	}
}
