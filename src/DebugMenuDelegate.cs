/// <summary>
/// Called with an item's new value (an action gets 0).
/// </summary>
public delegate void DebugMenuDelegate<T>(T value);
