/// <summary>
/// Raised when a banner notification is displayed.
/// </summary>
public class DisplayBannerNotification : ZGameEvent
{
}
