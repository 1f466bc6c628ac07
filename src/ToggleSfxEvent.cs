/// <summary>
/// Raised after the sound effects setting ("EnableSfx" in LocalSaveData) has changed.
/// </summary>
public class ToggleSfxEvent : ZGameEvent
{
}
