/// <summary>
/// Where an emitter sends its events: its own object, up its parents, or down its children.
/// </summary>
public enum MecanimEventEmitTypes
{
	Default,
	Upwards,
	Broadcast
}
