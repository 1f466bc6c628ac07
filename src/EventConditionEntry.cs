/// <summary>
/// One test of an EventCondition: animator parameter conditionParam of type conditionParamType,
/// compared by conditionMode with the value of that type.
/// </summary>
[System.Serializable]
public class EventConditionEntry
{
	public string conditionParam;
	public EventConditionParamTypes conditionParamType;
	public EventConditionModes conditionMode;
	public int intValue;
	public float floatValue;
	public bool boolValue;
}
