/// <summary>
/// Game event carrying a pie action, whose only value is destroyed.
/// </summary>
public class PieEvent : ZGameEvent
{
	public enum eActions
	{
		destroyed
	}
	public PieEvent(eActions a)
	{
		action = a;
	}

	public eActions action { get; private set; }
}
