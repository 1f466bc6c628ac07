/// <summary>
/// The story characters. None is a plain friend or guest; Default and Unassigned are what level
/// data holds when it names no character (path followers and climbers then build a random one).
/// CharacterRes holds the data for each character.
/// </summary>
public enum CharacterType
{
	Unassigned = -2,
	Default = -1,
	None = 0,
	Chef,
	SousChef,
	Owner,
	Rival,
}
