/// <summary>
/// Asks UIGlobal to show the yes/no system dialog; callback gets the answer.
/// </summary>
public class DisplayYesNoSystemDialog : ZGameEvent
{
	public delegate void YesNoDialogCallback(bool bYes);

	public DisplayYesNoSystemDialog(string sTitle, string sMessage, string sYesText, string sNoText, YesNoDialogCallback fnCallback, bool bBackIsNo)
	{
		title = sTitle;
		message = sMessage;
		yesText = sYesText;
		noText = sNoText;
		callback = fnCallback;
		backIsNo = bBackIsNo;
	}

	public string title { get; private set; }
	public string message { get; private set; }
	/// <summary>
	/// Empty keeps the dialog's own button text.
	/// </summary>
	public string yesText { get; private set; }
	public string noText { get; private set; }
	public YesNoDialogCallback callback { get; private set; }
	/// <summary>
	/// The back button answers no; otherwise it does nothing while the dialog shows.
	/// </summary>
	public bool backIsNo { get; private set; }
}
