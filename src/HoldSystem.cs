/*
 * Tracks timed holds keyed by Guid, each stored as an absolute end time read from a swappable
 * clock: game time by default, or real time since startup. Callers place a hold with Hold, query
 * it by id or across all holds, and end it early with RemoveHold. Queries also prune expired
 * entries as they run. Switching clocks clears every hold, because end times taken from one clock
 * mean nothing when read against the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Debug = System.Diagnostics.Debug;

public class HoldSystem
{
	public bool m_bDebugOutput;

	public Func<float> m_Time = () => Time.time;

	// Static NewID to get a guid for a hold operation.
	public static Guid NewID
	{
		get { return Guid.NewGuid(); }
	}

	public void UseGameTime()
	{
		m_Time = () => Time.time;

		m_Holds.Clear();
	}

	public void UseRealTime()
	{
		m_Time = () => Time.realtimeSinceStartup;

		m_Holds.Clear();
	}

	// Returns true if any Hold is still in effect
	public bool isHeld
	{
		get
		{
			return this.duration > 0.0f;

		}
	}

	public bool IsHeld(Guid nID)
	{
		return this.Duration(nID) > 0.0f;
	}

	// how long until all hold expire
	public float duration
	{
		get
		{
			float fDuration = 0.0f;
			if (m_Holds.Count > 0)
			{
				float fMaxTime = 0.0f;
				foreach (var entry in m_Holds)
				{
					fMaxTime = Mathf.Max(fMaxTime, entry.Value);
				}

				// The total is measured against the latest end time. For example, holds ending at
				// 12 and 15 with the clock at 10 give 5. Once that latest end time has passed,
				// every hold is dropped at once.
				fDuration = fMaxTime - m_Time();

				// expired?
				if (fDuration <= 0.0f)
				{
					fDuration = 0.0f;
					m_Holds.Clear();
				}
			}

			return fDuration;
		}
	}

	public float Duration(Guid nID)
	{
		float fEndTime;
		if (m_Holds.TryGetValue(nID, out fEndTime))
		{
			float fDuration = Mathf.Max(0f, fEndTime - m_Time());
			if (fDuration == 0f)
			{
				RemoveHold(nID);
			}

			return fDuration;
		}

		return 0.0f;
	}

	// Places a Hold that is uniquely identified by the returned guid.
	public Guid Hold(float fDuration = float.MaxValue)
	{
		Guid guid = NewID;

		Hold(guid, fDuration);

		return guid;
	}

	public void Hold(Guid nID, float fDuration = float.MaxValue)
	{
		if (fDuration <= 0.0f)
		{
			RemoveHold(nID);

			return;
		}

		m_Holds[nID] = m_Time() + fDuration;
	}

	public bool RemoveHold(Guid nID)
	{
		if (m_Holds.Remove(nID) == true)
		{
			return true;
		}

		return false;
	}

	[Conditional("DEBUG")]
	public void DebugHeld(Guid nID, float fDuration)
	{
		if (m_bDebugOutput)
		{
			if (fDuration < 0f)
			{
				// values < 0 means the hold ends.
				return;
			}

			if (fDuration > 0f)
			{
				return;
			}

			foreach (KeyValuePair<Guid, float> entry in m_Holds)
			{
				float fTimeleft = entry.Value - m_Time();

				if (fTimeleft > 0f)
				{
				}
			}
		}
	}

	private Dictionary<Guid, float> m_Holds = new Dictionary<Guid, float>(3);
}
