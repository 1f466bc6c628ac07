/// <summary>
/// The type of the animator parameter an EventConditionEntry tests.
/// </summary>
public enum EventConditionParamTypes
{
	Int,
	Float,
	Boolean
}
