/// <summary>
/// Raised when the game reaches a named content placement (e.g. "enter_popup_coin_store") where
/// other content such as a cross promotion may be shown.
/// </summary>
public class ContentPlacementEvent : ZGameEvent
{
	public enum EAction
	{
		Start
	}

	public ContentPlacementEvent(string sPlacement, EAction eAction = EAction.Start)
	{
		placement = sPlacement;
		action = eAction;
	}

	public string placement { get; private set; }
	public EAction action { get; private set; }
}
