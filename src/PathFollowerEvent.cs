/// <summary>
/// Announces a path follower's walk start, walk end or destruction through ZEventSystem.
/// </summary>
public class PathFollowerEvent : ZGameEvent
{
    public enum eActions
    {beginWalk, endWalk, destroyed}

    public eActions action { get; private set; }

    public PathFollowerEvent(eActions a)
    {
        this.action = a;
    }
}
