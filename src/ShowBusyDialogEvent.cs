/// <summary>
/// Asks UIGlobal to show or hide the busy dialog. bBlockInput keeps input off while it shows;
/// bImmediate shows or hides it at once rather than after a short delay.
/// </summary>
public class ShowBusyDialogEvent : ZGameEvent
{
	public ShowBusyDialogEvent(bool bShow, bool bBlockInput = false, bool bImmediate = false)
	{
		show = bShow;
		blockInput = bBlockInput;
		immediate = bImmediate;
	}

	public bool show { get; private set; }
	public bool blockInput { get; private set; }
	public bool immediate { get; private set; }
}
