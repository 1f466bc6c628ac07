/*
 * When the flag is set, moves this object up to its grandparent once at Start; objects with no
 * parent stay where they are.
 */
using UnityEngine;

public class Reparent : MonoBehaviour
{
	public bool m_MoveUpOneLevel;

	private void Start()
	{
		if (m_MoveUpOneLevel && base.transform.parent != null)
		{
			base.transform.parent = base.transform.parent.parent;
		}
	}
}
