/// <summary>
/// A game event that carries the app request whose shared puzzle should be launched.
/// </summary>
public class PuzzleSharingLaunchPuzzleEvent : ZGameEvent
{
    public AppRequest appRequest { get; private set; }

    public PuzzleSharingLaunchPuzzleEvent(AppRequest request)
    {
        appRequest = request;
    }
}
