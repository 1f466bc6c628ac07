/// <summary>
/// Carries the accepted request to listeners, raised once per request by AppRequest.onAcceptGift
/// through ZEventSystem after it marks itself accepted.
/// </summary>
public class GiftAcceptedEvent : ZGameEvent
{
    public AppRequest m_Request;

    public GiftAcceptedEvent(AppRequest request)
    {
        this.m_Request = request;
    }
}
