/*
 * Builds scratch-card reward sets from game config and tracks the player's daily scratcher streak.
 * A config update rebuilds the sets, grouped by class, and the ordered list of daily classes.
 * CalcNodeRewardSetList then deals sets out to card nodes, and crCollectReward grants a set's
 * allowed gifts and, for daily cards, advances the stored count and date. The daily timing checks
 * compare the stored date with network time against a minimum and a maximum interval, and
 * DailyRewardsCheckReset restarts the streak once the maximum has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class ScratcherRewards : MonoBehaviour
{
//
// Types
//
	public class RewardItem
	{
		public RewardItem(int nQuantity, zSybeZoUser.GiftTypes giftType)
		{
			m_GiftType = giftType;
			m_Quantity = nQuantity;
		}

		public bool isAllowed
		{
			get
			{
				return zSybeZoUser.isGiftAllowed(m_GiftType);
			}
		}

		public zSybeZoUser.GiftTypes		m_GiftType;
		public int 								m_Quantity;
	};

	public class RewardSet
	{
		public RewardSet( List<RewardItem> pRewardItemList, string sUniqueID, string sPresentationID )
		{
			m_RewardItemList	= pRewardItemList;
			m_sUniqueID			= sUniqueID;
			m_sPresentationID	= sPresentationID;
		}
		public string						m_sUniqueID;
		public string						m_sPresentationID;
		public List<RewardItem>				m_RewardItemList;

		public IEnumerable<RewardItem>		allowedItems		{ get { return m_RewardItemList.Where( ri => ri.isAllowed ); } }
		/// <summary>
		/// A set is unusable only when it has items but none are currently allowed; an empty set is
		/// not unusable.
		/// </summary>
		public bool							unusable			{ get { return m_RewardItemList.Count > 0 && !allowedItems.Any(); } }
	};


	public class ScratcherDaily
	{
		public string	m_sRewardClass;
	}

//
// Public Members
//

	public static ScratcherRewards instance { get; private set; }
//
// Implementations
//
	private void Awake()
	{
		instance = this;
	}


	private void		OnEnable()
	{
		m_EventBank = new ZEventBank( ZEventBank.Listener<GameConfigUpdatedEvent>( OnGameConfigUpdatedEvent ) );
		// The debug toggle is registered only once player prefs have loaded.
		WelmeRa.PlayerPrefs.ExecuteAfterLoad( LocalLoad );
	}
	private void		OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void		LocalLoad()
	{
		DebugMenu.AddBool("ScratcherRewards/Daily 1 Minute Days", false, OnDebugDaily1MinuteDays, false, null, true );
	}

	static void OnDebugDaily1MinuteDays(bool bDummy)
	{
		if (instance != null)
		{
			// When on, the minimum and maximum daily intervals shrink to one minute and two
			// minutes fifteen seconds.
			instance.m_bOneMinuteDays = bDummy;
		}
	}


	private void		OnGameConfigUpdatedEvent( GameConfigUpdatedEvent e )
	{
		System.Collections.Generic.SortedList<int, string> pSortedList					= new SortedList<int, string>();
		// The set dictionary is rebuilt from scratch on each config update, so entries removed
		// from config disappear.
		m_pClassedRewardSetDictionary.Clear();
		foreach( KeyValuePair< string, string > pair in GameConfig.GetPrefixSet("ScratcherRewardSet") )
		{
			List<RewardItem>		pRewardItemList = new List<RewardItem>();
			string[]				tokens = pair.Value.Split(',');
			// Values are comma-separated count,gift pairs and the loop steps two tokens at a time,
			// so "3,a,1,b" gives two items and a trailing unpaired token is ignored. Pairs with a
			// non-positive or unparsable count, or an unknown gift type, are dropped.
			for( int t = 0; t < tokens.Length - 1; ++t )
			{
				int									nCount;
				int.TryParse( tokens[ t++ ], out nCount );

				zSybeZoUser.GiftTypes			giftType = zSybeZoUser.instance.getGiftType( tokens[ t ] );

				if( nCount > 0 && giftType != zSybeZoUser.GiftTypes.invalid )
				{
					pRewardItemList.Add( new RewardItem( nCount, giftType ) );
				}
			}

			// Sets with no usable items are never stored.
			if( pRewardItemList.Count == 0 )	{ continue; }

			List< string >						pKeyTokens = new List<string>( GameConfig.KeySplitter( pair.Key ) );
			if( pKeyTokens.Count < 2 )			{ continue; }	// no one should get here because pair.value wasnt empty, which means there's no point in defining set
			// Key tokens are unique ID, presentation ID and class; a missing class becomes the
			// empty string, so all such sets share one class.
			while( pKeyTokens.Count < 3 )		{ pKeyTokens.Add( string.Empty ); }

			List<RewardSet>		pRewardSetList = null;
			if( !m_pClassedRewardSetDictionary.TryGetValue( pKeyTokens[ 2 ], out pRewardSetList ) )
			{
				pRewardSetList = new List<RewardSet>();
				m_pClassedRewardSetDictionary[ pKeyTokens[ 2 ] ] = pRewardSetList;
			}

			pRewardSetList.Add( new RewardSet( pRewardItemList, pKeyTokens[ 0 ], pKeyTokens[ 1 ] ) );
		}

		foreach( KeyValuePair< string, string > pair in GameConfig.GetPrefixSet("ScratcherDaily") )
		{
			int				nKey;
			// Non-numeric or negative keys are skipped, and the SortedList orders the daily
			// classes by key.
			if( int.TryParse( pair.Key, out nKey ) )
			{
				if (nKey < 0)	{ continue; }

				pSortedList[ nKey ] = pair.Value;
			}
		}

		m_pScratcherDailyClassList = new List<string>( pSortedList.Values );
	}

	private Dictionary<string, List<RewardSet>>			m_pClassedRewardSetDictionary = new Dictionary<string, List<RewardSet>>();
	private List<string>								m_pScratcherDailyClassList;
	private bool										m_bOneMinuteDays = false;
	/// <summary>
	/// Returns nNumNodes sets for sClass, or an empty list when the class is unknown or empty. One
	/// set is placed nNumMatchRequirement times; each other set from a shuffled copy gets at most
	/// nNumMatchRequirement − 1 copies, forced to that maximum when the remaining slots need it.
	/// Example with 9 nodes, requirement 3 and 4 sets: 3 copies of the first, then the forced
	/// branch gives 2 copies of each of the other three, 9 in all.
	/// </summary>
	public List<RewardSet>		CalcNodeRewardSetList( int nNumNodes, int nNumMatchRequirement, string sClass )
	{
		List<RewardSet>											pRetRewardSetList = new List<RewardSet>();
		List<RewardSet> pSourceRewardSetList = null;
		if( m_pClassedRewardSetDictionary.TryGetValue( sClass, out pSourceRewardSetList ) && pSourceRewardSetList.Count > 0 )
		{
			List<RewardSet>										pTempRewardSetList = new List<RewardSet>( pSourceRewardSetList );
			AIUtils.Shuffle( pTempRewardSetList );

			RewardSet											pRewardSet = AIUtils.PopLast( pTempRewardSetList );

			// first populate the your first reward set into the return set; we already decremented our ability to use it once
			for( int r = 0; r < nNumMatchRequirement; ++r )
			{
				pRetRewardSetList.Add( pRewardSet );
			}

			// populate unique reward sets until we reach our max, randomly adding entropy; will exhaust list first
			while( pTempRewardSetList.Count > 0 && pRetRewardSetList.Count < nNumNodes )
			{
				pRewardSet = AIUtils.PopLast( pTempRewardSetList );

				int												nMaxUses;
				if( nNumNodes - pRetRewardSetList.Count >= pTempRewardSetList.Count * ( nNumMatchRequirement - 1 ) )
				{
					nMaxUses = nNumMatchRequirement - 1;		// we have to go all the way or we'll run out
				}
				else
				{
					// Random.Range with ints excludes the upper bound, so with requirement 3 this
					// yields 1 or 2; Max keeps the range non-empty when the requirement is 1.
					nMaxUses = Random.Range( 1, Mathf.Max( nNumMatchRequirement, 2 ) );
				}

				for( ; pRetRewardSetList.Count < nNumNodes && nMaxUses > 0; --nMaxUses )
				{
					pRetRewardSetList.Add( pRewardSet );
				}
			}
			
			// keep adding unique sets until we reach our max
			if( pRetRewardSetList.Count < nNumNodes )
			{
				pTempRewardSetList				= new List<RewardSet>( AIUtils.Shuffle( pSourceRewardSetList ) );
				int																nAddIndex = 0;
				while( pRetRewardSetList.Count < nNumNodes )
				{
					pRetRewardSetList.Add( pTempRewardSetList[ nAddIndex ] );
					if( ++nAddIndex >= pTempRewardSetList.Count )
					{
						nAddIndex = 0;
					}
				}
			}
		}
		// The final shuffle means node positions do not follow the order in which sets were
		// placed.
		AIUtils.Shuffle( pRetRewardSetList );

		return pRetRewardSetList;
	}

	public IEnumerator	crCollectReward( RewardSet rewards, bool bIsDaily )
	{
		bool														bSuccess = true;
		foreach( RewardItem rewardItem in rewards.allowedItems )
		{
			// The tag uses the stored count before this collection increments it.
			string													sSource = "DailyRewardDay" + GetDailyRewardsCollected().ToString();		// only used for reward sets tagged in daily
			zSybeZoUser.acceptGift( rewardItem.m_GiftType, rewardItem.m_Quantity, true, sSource );
		}

		if( bSuccess && bIsDaily )
		{
			int													nDailyRewardsCollected = GetDailyRewardsCollected();
			++nDailyRewardsCollected;
			SetDailyRewardsCollected( nDailyRewardsCollected );
			// Stamping the collection time starts the next minimum interval from now.
			SetDailyRewardDate( NetworkTime.nowFallbackPV );

			zCurrentUser.instance.save( UserDataStore.Local );	// need this in case something crashes

			Analytics.LogEventUP( 
				Analytics._EventCategories.Engagement, 
				Analytics._EventCategoryNames.DailyRewards, 
				string.Empty, 
				Analytics._EventNames.Collect, 
				new SOList()
				.Add( "day", GetDailyRewardsCollected() ) );
		}

		yield break;
	}

	public int			GetDailyRewardsCollected()
	{
		// Returns -1 when the key has never been stored.
		return zCurrentUser.instance.getInt( "DailyScratcherRewardsCollected", -1, UserDataStore.LocalAndServer );
	}

	private void		SetDailyRewardsCollected( int nCollected )
	{
		zCurrentUser.instance.setInt( "DailyScratcherRewardsCollected", nCollected, UserDataStore.LocalAndServer );
	}

	private System.DateTime				GetDailyRewardDate()
	{
		// DateTime.MinValue is passed as the default for a missing stored date.
		return NetworkTime.ParseDateTime( zCurrentUser.instance.getString( "LastConsecutiveDailyScratcherRewardDate", null, UserDataStore.LocalAndServer ), System.DateTime.MinValue );
	}

	private void		SetDailyRewardDate( System.DateTime pDateTime )
	{
		string		sDateTime = NetworkTime.DateTimeToString( pDateTime );
		zCurrentUser.instance.setString( "LastConsecutiveDailyScratcherRewardDate", sDateTime, UserDataStore.LocalAndServer );
	}

	private System.TimeSpan				GetMinDailyBonusTimeSpan()
	{
		if (m_bOneMinuteDays)
		{
			return new System.TimeSpan( 0, 1, 0 );
		}

		int				nHours = GameConfig.getValue<int>( "DailyReturnBonusTimeHours", 24 );	// 24 hrs
		return new System.TimeSpan( nHours, 0, 0 );
	}

	private System.TimeSpan				GetMaxDailyBonusTimeSpan()
	{
		if (m_bOneMinuteDays)
		{
			return new System.TimeSpan( 0, 2, 15 );	// 2.25 min
		}

		int				nHours = GameConfig.getValue<int>( "DailyReturnBonusTimeHours", 24 );	// 24 hrs
		// Adds half of nHours, as 2n shifted right by 2: the default 24 gives 36 hours and 25
		// gives 37.
		nHours = nHours + ((nHours + nHours) >> 2);
		return new System.TimeSpan( nHours, 0, 0 );
	}

	public bool			DailyRewardsCheckReset()
	{
		System.DateTime?										currentDateTime = NetworkTime.now;
		              
		// Without network time nothing is reset and false is returned.
		if( currentDateTime.HasValue )
		{
			System.DateTime										dailyPlusMaxDateTime = GetDailyRewardDate() + GetMaxDailyBonusTimeSpan();
			if( ( currentDateTime.Value - dailyPlusMaxDateTime ).CompareTo( System.TimeSpan.Zero ) > 0 )
			{
				float											fHoursExceeded = 0f;
				int												nLastDailyRewardsCollected = GetDailyRewardsCollected();	// -1 indicates not this code not reached
				// Hours exceeded are only measured when the previous streak had at least one
				// collection; an overflow exception from the conversion becomes float.MaxValue.
				if( nLastDailyRewardsCollected > 0 )
				{
					System.TimeSpan								exceedTime = currentDateTime.Value - dailyPlusMaxDateTime;
					double										dHoursExceeded = exceedTime.TotalHours;
					try
					{
						fHoursExceeded = System.Convert.ToSingle( dHoursExceeded );
					}
					catch( System.OverflowException )
					{
						fHoursExceeded = float.MaxValue;
					}
				}

				Analytics.LogEventUP( 
					Analytics._EventCategories.Engagement, 
					Analytics._EventCategoryNames.DailyRewards, 
					string.Empty, 
					Analytics._EventNames.Start, 
					new SOList()
					.Add( "prior_session_days", nLastDailyRewardsCollected )
					.Add( "hours_exceeded", fHoursExceeded ) );

				// Backdating the date by the minimum interval makes IsDailyScratcherAvailable true
				// at once, so the restarted streak can be collected straight away from a count of
				// 0.
				SetDailyRewardDate( currentDateTime.Value - GetMinDailyBonusTimeSpan() );
				SetDailyRewardsCollected( 0 );

				return true;
			}
		}

		return false;
	}

	public bool			IsDailyRewardsSurfaced()
	{
		if (m_pClassedRewardSetDictionary.Count > 0)	
		{ 
			return true;
		}

		return false;
	}

	public System.TimeSpan			GetDailyRewardsTimeLeft()
	{
		System.DateTime? pNow = NetworkTime.now;
		// Negative once the card is available; zero when network time is unknown.
		if (pNow != null)		{ return GetDailyRewardDate() + GetMinDailyBonusTimeSpan() - pNow.Value; }
		
		return new System.TimeSpan( 0 );
	}

	public bool HasDailyRewardsExpired()
	{
		System.DateTime? pNow = NetworkTime.now;
		if (pNow != null)		{ return pNow.Value > GetDailyRewardDate() + GetMaxDailyBonusTimeSpan(); }
		
		return false;	// don't want to get stuck in scratcher, so on error, pretend like reward hasn't expired
	}

	public bool			IsDailyScratcherAvailable()
	{
		if( !IsDailyRewardsSurfaced() )
		{
			return false;		// don't bother checking further if settings say we don't have daily bonus
		}

		System.DateTime? pNow = NetworkTime.now;
		if (pNow == null)		{ return false; }	// wait to give network time a chance to work on this
		
		// There is no upper bound here; passing the maximum interval is handled by
		// HasDailyRewardsExpired and DailyRewardsCheckReset.
		return pNow.Value >= GetDailyRewardDate() + GetMinDailyBonusTimeSpan();
	}

//
// Members
//
	private ZEventBank									m_EventBank = null;
}
