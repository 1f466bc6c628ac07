/*
 * Empty base type that every event passed to ZEventSystem must derive from.
 */
#region Framework classes
public class ZGameEvent {}
#endregion
