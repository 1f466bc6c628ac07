using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Joins an animated object to the scene: its animation events (AnimEvent, called by the
/// animation) are queued for DequeueEvent and raised as AnimatorEvent, and its path points can be
/// made to follow scene objects (SetTarget). On Start it raises AnimationConnectorEvent
/// "Startup" so the scene can set those targets.
/// </summary>
public class AnimationConnector : MonoBehaviour
{
	public List<Transform> m_Path = new List<Transform>();

	private Queue<string> m_Events = new Queue<string>();
	private Dictionary<Transform, Transform> m_Targets = new Dictionary<Transform, Transform>();

	/// <summary>
	/// The oldest animation event not yet read, or null.
	/// </summary>
	public string DequeueEvent
	{
		get { return m_Events.Count > 0 ? m_Events.Dequeue() : null; }
	}

	void Start()
	{
		ZEventSystem.Raise(new AnimationConnectorEvent(this, "Startup"));
	}

	/// <summary>
	/// Called by the animation for each of its events.
	/// </summary>
	public void AnimEvent(string sEvent)
	{
		m_Events.Enqueue(sEvent);
		ZEventSystem.Raise(new AnimatorEvent(gameObject, sEvent));
	}

	/// <summary>
	/// Puts the path point on the target; unless bOnce, it keeps following it.
	/// </summary>
	public void SetTarget(Transform tPath, Transform tTarget, bool bOnce)
	{
		if (tPath == null || tTarget == null)
			return;
		tPath.position = tTarget.position;
		if (bOnce)
			m_Targets.Remove(tPath);
		else
			m_Targets[tPath] = tTarget;
	}

	/// <summary>
	/// Puts the named path point at a world position, on a layer.
	/// </summary>
	public void SetTarget(string sPathName, int nLayer, Vector3 vWorldPos)
	{
		Transform tPath = m_Path.Find(p => p != null && p.name == sPathName);
		if (tPath == null)
			return;
		m_Targets.Remove(tPath);
		tPath.position = vWorldPos;
		tPath.gameObject.layer = nLayer;
	}

	void LateUpdate()
	{
		foreach (KeyValuePair<Transform, Transform> kv in m_Targets)
		{
			if (kv.Key != null && kv.Value != null)
				kv.Key.position = kv.Value.position;
		}
	}
}
