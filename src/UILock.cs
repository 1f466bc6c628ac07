using UnityEngine;

public class UILock : MonoBehaviour
{
	// This object will ignore the lock
	public bool m_ignoreLock = true;

	// this object will react to the lock of id == m_lockId
	public int m_lockId = -1;
}
