using MatchThree;

/// <summary>
/// Raised when a matched block is destroyed, with the cascade count of the move and whether a
/// multiplying piece doubles it.
/// </summary>
public class DestroyBlockEvent : ZGameEvent
{
	public DestroyBlockEvent(CBoardAnalyzer.CMatchBlock pBlock, int nCascadeCount, bool bDoubler)
	{
		block = pBlock;
		cascadeCount = nCascadeCount;
		doubler = bDoubler;
	}

	public CBoardAnalyzer.CMatchBlock block { get; private set; }
	public int cascadeCount { get; private set; }
	public bool doubler { get; private set; }
}
