/// <summary>
/// Asks UIGlobal to show the OK system dialog; callback runs when it is closed.
/// </summary>
public class DisplayOkSystemDialog : ZGameEvent
{
	public delegate void OkDialogCallback();

	public DisplayOkSystemDialog(string sTitle, string sMessage, string sOkText = "", OkDialogCallback fnCallback = null)
	{
		title = sTitle;
		message = sMessage;
		okText = sOkText;
		callback = fnCallback;
	}

	public string title { get; private set; }
	public string message { get; private set; }
	/// <summary>
	/// Empty keeps the dialog's own button text.
	/// </summary>
	public string okText { get; private set; }
	public OkDialogCallback callback { get; private set; }
}
