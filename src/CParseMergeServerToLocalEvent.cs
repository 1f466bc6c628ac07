/// <summary>
/// Raised after server user data has been merged into the local copy.
/// </summary>
public class CParseMergeServerToLocalEvent : ZGameEvent
{
}
