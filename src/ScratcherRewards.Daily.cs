using UnityEngine;

public partial class ScratcherRewards
{
	/// <summary>
	/// The reward class of today's daily card: the ScratcherDaily entry for the days collected in a
	/// row, the last entry once past the end; the empty class when the config names none.
	/// </summary>
	public string		GetDailyRewardClass()
	{
		if( m_pScratcherDailyClassList == null || m_pScratcherDailyClassList.Count == 0 )	{ return string.Empty; }

		int				nDay = Mathf.Clamp( GetDailyRewardsCollected(), 0, m_pScratcherDailyClassList.Count - 1 );
		return m_pScratcherDailyClassList[ nDay ];
	}
}
