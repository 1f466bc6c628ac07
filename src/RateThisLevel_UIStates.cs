/// <summary>
/// UIStates specialised for RateThisLevel answers, with no members of its own.
/// </summary>
public class RateThisLevel_UIStates : UIStates<RateThisLevel>
{
}
