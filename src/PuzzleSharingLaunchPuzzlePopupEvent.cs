/// <summary>
/// A game event that carries the app request for which a launch-puzzle popup should be shown.
/// </summary>
public class PuzzleSharingLaunchPuzzlePopupEvent : ZGameEvent
{
    public AppRequest appRequest { get; private set; }

    public PuzzleSharingLaunchPuzzlePopupEvent(AppRequest request)
    {
        appRequest = request;
    }
}
