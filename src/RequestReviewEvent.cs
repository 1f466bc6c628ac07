/// <summary>
/// An empty ZGameEvent subclass; only its type carries meaning to listeners.
/// </summary>
public class RequestReviewEvent : ZGameEvent
{
}
