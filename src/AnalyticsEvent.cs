/// <summary>
/// Two game events: one with no data, and one carrying an analytics action, plus an SOList payload
/// when that action is postEvent.
/// </summary>
public class AnalyticsReadyEvent : ZGameEvent
{
}

public class AnalyticsEvent : ZGameEvent
{
    public enum eActions
    {
        init,
        postEvent,
        setCustomerID,
        sendQueued,
    }
    public AnalyticsEvent(eActions action)
    {
        this.action = action;
    }

    /// <summary>
    /// Passing an SOList always sets the action to postEvent; the action-only constructor leaves
    /// soList null.
    /// </summary>
    public AnalyticsEvent(SOList soList)
    {
        this.action = AnalyticsEvent.eActions.postEvent;
        this.soList = soList;
    }

    public eActions action { get; private set; }
    public SOList soList { get; private set; }
}
