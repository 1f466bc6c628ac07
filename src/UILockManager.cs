using UnityEngine;

// Controls UI group locking through id's
public class UILockManager : MonoBehaviour
{
	/// <summary>
	/// Ids count up from 0, and -1 always means no group is locked.
	/// </summary>
	private int m_lastLockedId = -1;
	private int m_lockedGroup;

	public static UILockManager Get { get; private set; }
	void Awake()
	{
		Get = this;
		m_lockedGroup = -1;
	}

	/// <summary>
	/// Creates a new UI lock group and return its id
	/// </summary>
	/// <returns>The lock group id</returns>
	public int CreateLockGroup()
	{
		// Each call locks a new group, replacing any current lock without a warning.
		m_lastLockedId++;
		m_lockedGroup = m_lastLockedId;
		return m_lastLockedId;
	}

	/// <summary>
	/// Releases the current lock group
	/// </summary>
	/// <param name="groupId">Current group id</param>
	public void ReleaseLockGroup( int groupId )
	{
		// A group other than the locked one cannot release it; it only gets a warning and the lock
		// stays.
		if ( m_lockedGroup == -1 )
		{
			Debug.LogWarning( "Trying to release when no UI group is locked !" + groupId );
		}
		else if ( m_lockedGroup == groupId )
		{
			m_lockedGroup = -1;
		}
		else
		{
			Debug.LogWarning( "Cannot release lock from different UI group" );
		}
	}

	/// <summary>
	/// Gets if UI has a current valid lock
	/// </summary>
	/// <returns>True if has a valid lock, otherwise false</returns>
	public bool HasLock()
	{
		if (m_lockedGroup == -1)
			return false;

		return true;
	}

	/// <summary>
	/// Checks if a group is whether locked or able to be locked
	/// </summary>
	/// <param name="groupId">Group id</param>
	/// <returns>True if the group is whether locked or able to be locked, otherwise false</returns>
	public bool IsActualLockedGroup( int groupId )
	{
		// True when this group holds the lock, or when no lock is held at all.
		if (m_lockedGroup == groupId || m_lockedGroup == -1)
			return true;

		return false;
	}

	/// <summary>
	/// Gets the current locked group
	/// </summary>
	/// <returns>Current locked group</returns>
	public int GetActualLockedGroup()
	{
		return m_lockedGroup;
	}

	/// <summary>
	/// Release the current group debugging reasons only.
	/// Use preferly ReleaseLockGroup
	/// </summary>
	public void ReleaseActualLockGroup()
	{
		m_lockedGroup = -1;
	}
}
