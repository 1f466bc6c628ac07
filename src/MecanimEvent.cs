using System;

/// <summary>
/// A message sent by name when an animator state reaches a point of its time (normalizedTime,
/// 0 to 1 of a loop), with an optional parameter. While an emitter sends one, Context holds it.
/// </summary>
[Serializable]
public class MecanimEvent
{
	public string functionName;
	public float normalizedTime;
	public MecanimEventParamTypes paramType;
	public int intParam;
	public float floatParam;
	public string stringParam;
	public bool boolParam;
	/// <summary>
	/// Animator parameters that must hold for the event to be sent.
	/// </summary>
	public EventCondition condition = new EventCondition();

	/// <summary>
	/// The parameter of the kind paramType names; null for None.
	/// </summary>
	public object parameter
	{
		get
		{
			switch (paramType)
			{
			case MecanimEventParamTypes.Int32: return intParam;
			case MecanimEventParamTypes.Float: return floatParam;
			case MecanimEventParamTypes.String: return stringParam;
			case MecanimEventParamTypes.Boolean: return boolParam;
			default: return null;
			}
		}
	}

	/// <summary>
	/// The event being sent now, for its receivers.
	/// </summary>
	public static MecanimEvent Context { get; private set; }

	public static void SetCurrentContext(MecanimEvent evt)
	{
		Context = evt;
	}
}
