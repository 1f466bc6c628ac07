/// <summary>
/// Takes its starting state from a sibling GiftCollect_UIStatesInitializer; without one, returns no
/// initial state.
/// </summary>
public class GiftCollect_UIStates : UIStates<GiftCollect>
{
	protected override GiftCollect? GetInitialState()
	{
		GiftCollect_UIStatesInitializer oInitializer = GetComponent<GiftCollect_UIStatesInitializer>();
		return oInitializer != null ? oInitializer.GetState() : (GiftCollect?)null;
	}
}
