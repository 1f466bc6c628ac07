/// <summary>
/// The kind of parameter a MecanimEvent passes with its message.
/// </summary>
public enum MecanimEventParamTypes
{
	None,
	Int32,
	Float,
	String,
	Boolean
}
