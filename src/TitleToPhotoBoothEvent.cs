/// <summary>
/// Raised when the title screen goes to the photo booth.
/// </summary>
public class TitleToPhotoBoothEvent : ZGameEvent
{
}
