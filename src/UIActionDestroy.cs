/*
 * A UI action that destroys the assigned object through ZDestroy and finishes immediately.
 */
using UnityEngine;
using System.Collections;

public class UIActionDestroy : UIAction {

	public GameObject	m_ObjectToDestroy;

	public override IEnumerator Execute()
	{
		ZDestroy.Destroy( m_ObjectToDestroy );
		yield break;
	}
}
