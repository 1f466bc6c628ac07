/// <summary>
/// How an EventConditionEntry compares the animator parameter with its value.
/// </summary>
public enum EventConditionModes
{
	Equal,
	NotEqual,
	GreaterThan,
	LessThan,
	GreaterEqualThan,
	LessEqualThan
}
