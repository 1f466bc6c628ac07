namespace MatchThree
{
	/// <summary>
	/// The shape of a match. None is below zero so the others index an array of eight.
	/// </summary>
	public enum EMatchType
	{
		None = -1,
		Match_3 = 0,
		Match_4_Row,
		Match_4_Col,
		Match_5,
		Match_L,
		Match_T,
		Match_SuperT,
		Match_Square,
	}
}
