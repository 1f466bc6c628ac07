/// <summary>
/// Event carrying a GameConfig, set once at construction and read-only afterwards.
/// </summary>
public class GameConfigUpdatedEvent : ZGameEvent
{
    public GameConfigUpdatedEvent(GameConfig gc)
    {
        gameConfig = gc;
    }
    
    public GameConfig gameConfig { get; private set; }
}
