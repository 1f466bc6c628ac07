/// <summary>
/// The answer on the rate-this-level popup; None until the player taps one.
/// </summary>
public enum RateThisLevel
{
	None,
	ClickedYes,
	ClickedNo
}
