/*
 * On entering its animator state, sets one parameter of the chosen type from a string value
 * authored in the inspector.
 */
using UnityEngine;


public class SetAnimatorParameterOnEnter : StateMachineBehaviour
{
	public enum ParameterType
	{
		pINT,
		pBOOL,
		pFLOAT,
		pTRIGGER,
	}

	public ParameterType			m_ParameterType;
	public string					m_Parameter;
	public string					m_Value;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		switch (m_ParameterType)
		{
			case ParameterType.pBOOL:
			{
				// Matched case-insensitively; any other text leaves the bool unchanged.
				if (m_Value.ToLower() == "true")				{ animator.SetBool( m_Parameter, true );	}
				else if (m_Value.ToLower() == "false")			{ animator.SetBool( m_Parameter, false );	}
			} break;

			// Triggers ignore m_Value.
			case ParameterType.pTRIGGER:						animator.SetTrigger( m_Parameter );		break;

			case ParameterType.pFLOAT:
			{
				float			fl = 0.0f;
				// Unparsable numbers leave the parameter unchanged. The authored value is read with
				// a dot for decimals, whatever the device's culture.
				if (float.TryParse( m_Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fl ))			{ animator.SetFloat( m_Parameter, fl );		}
			} break;

			case ParameterType.pINT:
			{
				int				i = 0;
				// Unparsable integers also leave the parameter unchanged.
				if (int.TryParse( m_Value, out i ))				{ animator.SetInteger( m_Parameter, i );	}
			} break;
		}
	}
}
