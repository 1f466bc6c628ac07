/*
 * Each time the component is enabled, checks the anonymous session and shows the first list and
 * hides the second when it is valid, or the reverse when it is not.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleOnAnonSessionValid : MonoBehaviour
{
	public List<GameObject> m_OnlyIfSessionIsValid;
	public List<GameObject> m_OnlyIfSessionIsInvalid;

	private void OnEnable()
	{
		bool bSessionIsValid = zdkinit.IsAnonSessionValid();

		foreach ( GameObject obj in m_OnlyIfSessionIsValid )
		{
			UIGlobal.setActiveSafe( obj, bSessionIsValid );
		}

		foreach ( GameObject obj in m_OnlyIfSessionIsInvalid )
		{
			UIGlobal.setActiveSafe( obj, !bSessionIsValid );
		}
	}
}
