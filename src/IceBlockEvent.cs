/// <summary>
/// Raised when an ice block on the board is hit or destroyed.
/// </summary>
public class IceBlockEvent : ZGameEvent
{
	public enum eActions
	{
		hit,
		destroyed
	}

	public IceBlockEvent(eActions a)
	{
		action = a;
	}

	public eActions action { get; private set; }
}
