/// <summary>
/// Raised after the music setting ("EnableMusic" in LocalSaveData) has changed.
/// </summary>
public class ToggleMusicEvent : ZGameEvent
{
}
