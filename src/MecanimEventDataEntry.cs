using System;

/// <summary>
/// The events of one state (stateNameHash, as Animator.StringToHash gives) on one layer of an
/// animator controller.
/// </summary>
[Serializable]
public class MecanimEventDataEntry
{
	public UnityEngine.Object animatorController;
	public int layer;
	public int stateNameHash;
	public MecanimEvent[] events;
}
