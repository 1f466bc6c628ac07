/// <summary>
/// Raised when the photo booth returns to the title screen.
/// </summary>
public class PhotoBoothToTitleEvent : ZGameEvent
{
}
