namespace MatchThree
{
	/// <summary>
	/// The two coordinates of the player's swap that made a match.
	/// </summary>
	public class CSwapInfo
	{
		public CRPair m_oSwapFrom;
		public CRPair m_oSwapTo;

		public CSwapInfo(CRPair oFrom, CRPair oTo)
		{
			m_oSwapFrom = oFrom;
			m_oSwapTo = oTo;
		}
	}
}
