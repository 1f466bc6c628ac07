/// <summary>
/// Game event carrying the level number given at construction.
/// </summary>
public class MapChefArrivesAtNewLevelEvent : ZGameEvent {
    public MapChefArrivesAtNewLevelEvent(int nNewLevel) {
        level = nNewLevel;
    }

    public int level { get; private set; }
}
