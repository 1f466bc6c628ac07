/// <summary>
/// Raised when the play button of a level is selected.
/// </summary>
public class SelectPlay : ZGameEvent
{
}
