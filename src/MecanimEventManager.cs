using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Finds the MecanimEvents due on an animator this frame, those whose condition holds. Event tables
/// are keyed by controller instance id, then layer, then state name hash; LoadData builds one from a
/// MecanimEventData and also adds it to the shared table that GetEvents without a table reads.
/// </summary>
public static class MecanimEventManager
{
	private static Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> ms_Data = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();
	/// <summary>
	/// Last state seen per animator (instance id) and layer, for the shared table.
	/// </summary>
	private static Dictionary<int, Dictionary<int, Dictionary<int, AnimatorStateInfo>>> ms_LastStates = new Dictionary<int, Dictionary<int, Dictionary<int, AnimatorStateInfo>>>();

	public static Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> LoadData(MecanimEventData data)
	{
		var table = new Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>>();
		if (data == null || data.data == null)
			return table;
		foreach (MecanimEventDataEntry entry in data.data)
		{
			if (entry == null || entry.animatorController == null || entry.events == null)
				continue;
			int nController = entry.animatorController.GetInstanceID();
			Add(table, nController, entry);
			Add(ms_Data, nController, entry);
		}
		return table;
	}

	public static MecanimEvent[] GetEvents(int nControllerId, Animator animator)
	{
		if (animator == null)
			return null;
		Dictionary<int, Dictionary<int, AnimatorStateInfo>> lastStates;
		int nAnimator = animator.GetInstanceID();
		if (!ms_LastStates.TryGetValue(nAnimator, out lastStates))
		{
			lastStates = new Dictionary<int, Dictionary<int, AnimatorStateInfo>>();
			ms_LastStates[nAnimator] = lastStates;
		}
		return GetEvents(ms_Data, lastStates, nControllerId, animator);
	}

	/// <summary>
	/// The events whose time the animator passed since the last call with the same lastStates
	/// (kept per controller and layer); a state just entered counts from its start.
	/// </summary>
	public static MecanimEvent[] GetEvents(Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> data, Dictionary<int, Dictionary<int, AnimatorStateInfo>> lastStates, int nControllerId, Animator animator)
	{
		Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
		if (data == null || animator == null || !data.TryGetValue(nControllerId, out layers))
			return null;

		Dictionary<int, AnimatorStateInfo> last;
		if (!lastStates.TryGetValue(nControllerId, out last))
		{
			last = new Dictionary<int, AnimatorStateInfo>();
			lastStates[nControllerId] = last;
		}

		List<MecanimEvent> due = new List<MecanimEvent>();
		foreach (KeyValuePair<int, Dictionary<int, List<MecanimEvent>>> layer in layers)
		{
			AnimatorStateInfo current = animator.GetCurrentAnimatorStateInfo(layer.Key);
			AnimatorStateInfo previous;
			bool bSameState = last.TryGetValue(layer.Key, out previous) && previous.nameHash == current.nameHash;
			last[layer.Key] = current;

			List<MecanimEvent> events;
			if (!layer.Value.TryGetValue(current.nameHash, out events))
				continue;

			// A state just entered includes its events at time 0.
			float fFrom = bSameState ? previous.normalizedTime : -0.0001f;
			float fTo = current.normalizedTime;
			foreach (MecanimEvent evt in events)
			{
				// Due when a loop k gives k + t in (from, to], and its condition holds.
				if (Mathf.FloorToInt(fTo - evt.normalizedTime) > Mathf.FloorToInt(fFrom - evt.normalizedTime) && evt.condition.Test(animator))
					due.Add(evt);
			}
		}
		return due.ToArray();
	}

	private static void Add(Dictionary<int, Dictionary<int, Dictionary<int, List<MecanimEvent>>>> table, int nController, MecanimEventDataEntry entry)
	{
		Dictionary<int, Dictionary<int, List<MecanimEvent>>> layers;
		if (!table.TryGetValue(nController, out layers))
			table[nController] = layers = new Dictionary<int, Dictionary<int, List<MecanimEvent>>>();
		Dictionary<int, List<MecanimEvent>> states;
		if (!layers.TryGetValue(entry.layer, out states))
			layers[entry.layer] = states = new Dictionary<int, List<MecanimEvent>>();
		List<MecanimEvent> events;
		if (!states.TryGetValue(entry.stateNameHash, out events))
			states[entry.stateNameHash] = events = new List<MecanimEvent>();
		foreach (MecanimEvent evt in entry.events)
		{
			if (evt != null && !events.Contains(evt))
				events.Add(evt);
		}
	}
}
